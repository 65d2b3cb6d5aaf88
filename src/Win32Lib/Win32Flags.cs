/*
 * Gathers the numeric values the library exchanges with the shell and the common controls as
 * constants and enums, grouped by the Windows prefix of their names. Flags enums are combined with
 * | and tested with &. A member of value 0 in a Flags enum therefore marks the absence of other
 * bits rather than a bit of its own. The unsigned underlying types match the native fields these
 * values travel in. Two enums repeat the file-operation values under other names.
 */
using System;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Shell and common-control flag values used by the library, with the values Windows gives
	/// them.
	/// </summary>
	public class Win32Flags
	{
		public const int S_OK = 0;
		/// <summary>
		/// 260 is the character count of the fixed path buffers in Win32Structs, terminator
		/// included.
		/// </summary>
		public const int MAX_PATH = 260;

		/// <summary>Attributes the library reads one by one; each value is a single bit.</summary>
		[Flags]
		public enum SFGAO : uint
		{
			None = 0,
			SFGAO_HASPROPSHEET = 0x00000040,
			SFGAO_GHOSTED = 0x00008000,
			SFGAO_LINK = 0x00010000,
			SFGAO_SHARE = 0x00020000,
			SFGAO_READONLY = 0x00040000,
			SFGAO_HIDDEN = 0x00080000,
			SFGAO_REMOVABLE = 0x02000000,
			SFGAO_COMPRESSED = 0x04000000,
			SFGAO_BROWSABLE = 0x08000000,
			SFGAO_FILESYSANCESTOR = 0x10000000,
			SFGAO_FOLDER = 0x20000000,
			SFGAO_FILESYSTEM = 0x40000000,
			/// <summary>
			/// This member needs the uint base, because 0x80000000 is outside the range of int.
			/// </summary>
			SFGAO_HASSUBFOLDER = 0x80000000
		}

		/// <summary>Attribute masks and bits used in default attribute requests.</summary>
		[Flags]
		public enum SFGAOF : uint
		{
			/// <summary>
			/// This is a mask of several bits (0x100 | 0x40 | 0x20 | 0x10 | 0x4 | 0x2 | 0x1 =
			/// 0x177), not a single attribute, so test it with (value &amp; mask) != 0.
			/// </summary>
			SFGAO_CAPABILITYMASK = 0x00000177,
			SFGAO_ISSLOW = 0x00004000,
			SFGAO_GHOSTED = 0x00008000,
			SFGAO_LINK = 0x00010000,
			SFGAO_SHARE = 0x00020000,
			SFGAO_STREAM = 0x00400000,
			SFGAO_FOLDER = 0x20000000,
			SFGAO_FILESYSTEM = 0x40000000
		}

		[Flags]
		public enum SHGFI : uint
		{
			/// <summary>
			/// The value is zero: large icons are what you get when SHGFI_SMALLICON is absent, so
			/// (flags &amp; SHGFI_LARGEICON) is always zero and tells nothing.
			/// </summary>
			SHGFI_LARGEICON = 0x00000000,
			SHGFI_SMALLICON = 0x00000001,
			SHGFI_OPENICON = 0x00000002,
			SHGFI_PIDL = 0x00000008,
			SHGFI_TYPENAME = 0x00000400,
			SHGFI_SYSICONINDEX = 0x00004000,
			SHGFI_SELECTED = 0x00010000
		}

		[Flags]
		public enum SHCONTF : uint
		{
			SHCONTF_FOLDERS = 0x0020,
			SHCONTF_NONFOLDERS = 0x0040,
			SHCONTF_INCLUDEHIDDEN = 0x0080
		}

		public enum SHGDN : uint
		{
			SHGDN_NORMAL = 0x0000,
			SHGDN_INFOLDER = 0x0001,
			SHGDN_FORPARSING = 0x8000
		}

		/// <summary>
		/// Special folder ids. The values equal those of Environment.SpecialFolder where both name
		/// the same folder.
		/// </summary>
		public enum CSIDL
		{
			CSIDL_DESKTOP = 0x0000,
			CSIDL_PROGRAMS = 0x0002,
			CSIDL_PERSONAL = 0x0005,
			CSIDL_FAVORITES = 0x0006,
			CSIDL_STARTUP = 0x0007,
			CSIDL_RECENT = 0x0008,
			CSIDL_SENDTO = 0x0009,
			CSIDL_BITBUCKET = 0x000A,
			CSIDL_STARTMENU = 0x000B,
			CSIDL_MYMUSIC = 0x000D,
			CSIDL_DESKTOPDIRECTORY = 0x0010,
			CSIDL_DRIVES = 0x0011,
			CSIDL_TEMPLATES = 0x0015,
			CSIDL_APPDATA = 0x001A,
			CSIDL_LOCAL_APPDATA = 0x001C,
			CSIDL_COMMON_APPDATA = 0x0023,
			CSIDL_MYPICTURES = 0x0027,
			CSIDL_PROFILE = 0x0028,
			/// <summary>
			/// These two are bits OR'ed onto a folder id, for example CSIDL_PERSONAL |
			/// CSIDL_FLAG_CREATE = 0x8005. The enum has no Flags attribute, so such a value prints
			/// as a plain number.
			/// </summary>
			CSIDL_FLAG_DONT_VERIFY = 0x4000,
			CSIDL_FLAG_CREATE = 0x8000
		}

		[Flags]
		public enum LVIF : uint
		{
			LVIF_TEXT = 0x0001,
			LVIF_IMAGE = 0x0002,
			LVIF_STATE = 0x0008
		}

		[Flags]
		public enum LVIS : uint
		{
			LVIS_CUT = 0x0004
		}

		[Flags]
		public enum TVIF
		{
			TVIF_CHILDREN = 0x0040
		}

		public enum TVSIL
		{
			TVSIL_NORMAL = 0
		}

		[Flags]
		public enum TPM : uint
		{
			RIGHTBUTTON = 0x0002,
			RETURNCMD = 0x0100
		}

		[Flags]
		public enum CMF : uint
		{
			CMF_EXPLORE = 0x00000004
		}

		public enum CDB2N : uint
		{
			CDB2N_CONTEXTMENU_DONE = 0x00000001,
			CDB2N_CONTEXTMENU_START = 0x00000002
		}

		[Flags]
		public enum SVSIF : uint
		{
			/// <summary>
			/// The value is zero, so it only means something when passed alone; OR'ing it with
			/// other flags changes nothing.
			/// </summary>
			SVSI_DESELECT = 0x00000000,
			SVSI_SELECT = 0x00000001,
			SVSI_DESELECTOTHERS = 0x00000004,
			SVSI_ENSUREVISIBLE = 0x00000008,
			SVSI_FOCUSED = 0x00000010
		}

		public enum SVUIA_STATUS : uint
		{
			SVUIA_DEACTIVATE = 0,
			SVUIA_ACTIVATE_NOFOCUS = 1
		}

		public enum FOLDERVIEWMODE
		{
			/// <summary>
			/// FVM_FIRST and FVM_ICON both have the value 1, so Enum.ToString of 1 may give either
			/// name.
			/// </summary>
			FVM_FIRST = 1,
			FVM_ICON = 1,
			FVM_SMALLICON = 2,
			FVM_LIST = 3,
			FVM_DETAILS = 4
		}

		[Flags]
		public enum FOLDERFLAGS : uint
		{
			FWF_SNAPTOGRID = 0x00000008
		}

		public enum DVASPECT : uint
		{
			DVASPECT_CONTENT = 1
		}

		[Flags]
		public enum TYMED : uint
		{
			TYMED_HGLOBAL = 1
		}

		public enum SHGDFIL
		{
			SHGDFIL_FINDDATA = 1
		}

		[Flags]
		public enum ISIOI : uint
		{
			ISIOI_ICONFILE = 0x00000001,
			ISIOI_ICONINDEX = 0x00000002
		}

		public enum ListViewNotifications
		{
			/// <summary>
			/// The value is negative, but NMHDR.code is uint, and there this code reads as
			/// 0xFFFFFF9B (2^32 - 101).
			/// </summary>
			LVN_ITEMCHANGED = -101
		}

		public enum FileOperations : uint
		{
			FO_MOVE = 0x0001,
			FO_COPY = 0x0002,
			FO_DELETE = 0x0003,
			FO_RENAME = 0x0004
		}

		[Flags]
		public enum ShellFileOperationFlags : ushort
		{
			FOF_MULTIDESTFILES = 0x0001,
			FOF_NOCONFIRMATION = 0x0010,
			FOF_WANTMAPPINGHANDLE = 0x0020,
			FOF_ALLOWUNDO = 0x0040,
			FOF_NOCONFIRMMKDIR = 0x0200
		}

		/// <summary>SHFILEOPSTRUCT.wFunc values under SHFOP's names.</summary>
		public enum TwFuncOption : uint
		{
			/// <summary>
			/// These are the same values as FileOperations, so the two enums convert into each
			/// other by cast without change.
			/// </summary>
			wMOVE = 0x0001,
			wCOPY = 0x0002,
			wDELETE = 0x0003,
			wRENAME = 0x0004
		}

		/// <summary>SHFILEOPSTRUCT.fFlags values under SHFOP's names.</summary>
		[Flags]
		public enum TfFlagsOption : ushort
		{
			MULTIDESTFILES = 0x0001,
			NOCONFIRMATION = 0x0010,
			WANTMAPPINGHANDLE = 0x0020,
			ALLOWUNDO = 0x0040,
			NOCONFIRMMKDIR = 0x0200
		}
	}
}
