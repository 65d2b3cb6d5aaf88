// Stand-in for the Windows shell and window manager (shell32), used because Mono on Linux has
// none. It answers the library's calls from the real file system.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Torridex.Win32Lib
{
	public static class ShellApi
	{
		const uint SHGFI_SMALLICON = 0x1, SHGFI_OPENICON = 0x2, SHGFI_PIDL = 0x8, SHGFI_DISPLAYNAME = 0x200;
		const uint SHGFI_TYPENAME = 0x400, SHGFI_ATTRIBUTES = 0x800, SHGFI_SYSICONINDEX = 0x4000;

		public static int SHGetDesktopFolder(out IntPtr ppshf)
		{
			ppshf = StandInPidl.ComPointer(new StandInShellFolder(new List<string>()), typeof(IShellFolder));
			return Win32Flags.S_OK;
		}

		public static int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut)
		{
			List<string> names = StandInPidl.NamesOf(pszName);
			if (names == null)
			{
				ppidl = IntPtr.Zero;
				psfgaoOut = 0;
				return unchecked((int)0x80070002);
			}
			ppidl = StandInPidl.Create(names);
			psfgaoOut = sfgaoIn & StandInPidl.Attributes(names);
			return Win32Flags.S_OK;
		}

		/// <summary>
		/// The desktop is the empty list, the drives folder is "/", the recycle bin is the trash
		/// folder, and other ids are the Environment.SpecialFolder of the same value.
		/// </summary>
		public static int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl)
		{
			ppidl = IntPtr.Zero;
			List<string> names;
			if (nFolder == (int)Win32Flags.CSIDL.CSIDL_DESKTOP)
			{
				names = new List<string>();
			}
			else if (nFolder == (int)Win32Flags.CSIDL.CSIDL_DRIVES)
			{
				names = new List<string>(new string[] { "/" });
			}
			else
			{
				string path = SpecialFolderPath(nFolder);
				names = path == "" ? null : StandInPidl.NamesOf(path);
			}
			if (names == null)
			{
				return StandInPidl.E_FAIL;
			}
			ppidl = StandInPidl.Create(names);
			return Win32Flags.S_OK;
		}

		internal static string TrashPath
		{
			get
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/Trash/files");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		static string SpecialFolderPath(int nFolder)
		{
			switch (nFolder)
			{
				case (int)Win32Flags.CSIDL.CSIDL_DESKTOP:
					return StandInPidl.DesktopPath;
				case (int)Win32Flags.CSIDL.CSIDL_DRIVES:
					return "/";
				case (int)Win32Flags.CSIDL.CSIDL_BITBUCKET:
					return TrashPath;
			}
			if (!Enum.IsDefined(typeof(Environment.SpecialFolder), nFolder))
			{
				return "";
			}
			return Environment.GetFolderPath((Environment.SpecialFolder)nFolder);
		}

		public static int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate)
		{
			string path = SpecialFolderPath(nFolder);
			if (path == "")
			{
				return 0;
			}
			if (fCreate)
			{
				Directory.CreateDirectory(path);
			}
			lpszPath.Append(path);
			return 1;
		}

		public static bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath)
		{
			if (pidl == IntPtr.Zero)
			{
				return false;
			}
			// Here any non-null list yields a path and true, the desktop included, whereas the
			// shell returns false for items outside the file system.
			pszPath.Append(StandInPidl.PathOf(StandInPidl.Read(pidl)));
			return true;
		}

		/// <summary>ppidlLast points into pidl, at its last item.</summary>
		public static int SHBindToParent(IntPtr pidl, Guid riid, out IntPtr ppv, out IntPtr ppidlLast)
		{
			ppv = IntPtr.Zero;
			ppidlLast = IntPtr.Zero;
			if (pidl == IntPtr.Zero)
			{
				return StandInPidl.E_FAIL;
			}
			List<string> names = StandInPidl.Read(pidl);
			if (names.Count > 0)
			{
				names.RemoveAt(names.Count - 1);
			}
			ppv = StandInPidl.ComPointer(new StandInShellFolder(names), typeof(IShellFolder));
			ppidlLast = StandInPidl.Last(pidl);
			return Win32Flags.S_OK;
		}

		public static int StrRetToBSTR(ref Win32Structs.STRRET pstr, IntPtr pidl, out string pbstr)
		{
			// uType is not read: every STRRET is taken as a task-allocated wide string and freed,
			// whereas the shell also converts the offset and ANSI forms. pidl is ignored as well.
			pbstr = Marshal.PtrToStringUni(pstr.pOleStr);
			Marshal.FreeCoTaskMem(pstr.pOleStr);
			pstr.pOleStr = IntPtr.Zero;
			return Win32Flags.S_OK;
		}

		/// <summary>Fills a WIN32_FIND_DATA for the item, found by its parsing name.</summary>
		public static int SHGetDataFromIDList(IShellFolder psf, IntPtr pidl, int nFormat, IntPtr pv, int cb)
		{
			Win32Structs.STRRET name;
			psf.GetDisplayNameOf(pidl, 0x8000, out name);
			string path;
			StrRetToBSTR(ref name, pidl, out path);
			if (nFormat != (int)Win32Flags.SHGDFIL.SHGDFIL_FINDDATA || !StandInPidl.Exists(path) || cb < Marshal.SizeOf(typeof(Win32Structs.WIN32_FIND_DATA)))
			{
				return StandInPidl.E_FAIL;
			}
			Marshal.StructureToPtr(StandInPidl.FindData(path), pv, false);
			return Win32Flags.S_OK;
		}

		/// <summary>The low word of an HRESULT, read as a signed value.</summary>
		public static int GetHResultCode(int hr)
		{
			return (short)(hr & 0xFFFF);
		}

		public static IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, uint uFlags)
		{
			if ((uFlags & SHGFI_PIDL) == 0)
			{
				return SHGetFileInfo(Marshal.PtrToStringUni(pidl), dwFileAttributes, ref psfi, cbFileInfo, uFlags);
			}
			return FileInfo(StandInPidl.Read(pidl), ref psfi, uFlags);
		}

		public static IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, Win32Flags.SHGFI uFlags)
		{
			return SHGetFileInfo(pidl, dwFileAttributes, ref psfi, cbFileInfo, (uint)uFlags);
		}

		public static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, uint uFlags)
		{
			// dwFileAttributes and cbFileInfo are not read, so SHGFI_USEFILEATTRIBUTES has no
			// effect here: a path that does not exist gives zero, while the shell can answer such
			// a call from the given attributes alone.
			List<string> names = StandInPidl.NamesOf(pszPath);
			if (names == null)
			{
				return IntPtr.Zero;
			}
			return FileInfo(names, ref psfi, uFlags);
		}

		public static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, Win32Flags.SHGFI uFlags)
		{
			return SHGetFileInfo(pszPath, dwFileAttributes, ref psfi, cbFileInfo, (uint)uFlags);
		}

		static IntPtr FileInfo(List<string> names, ref Win32Structs.SHFILEINFO psfi, uint uFlags)
		{
			uint attributes = StandInPidl.Attributes(names);
			if ((uFlags & SHGFI_DISPLAYNAME) != 0)
			{
				psfi.szDisplayName = StandInPidl.DisplayName(names);
			}
			if ((uFlags & SHGFI_TYPENAME) != 0)
			{
				psfi.szTypeName = StandInPidl.TypeName(names);
			}
			if ((uFlags & SHGFI_ATTRIBUTES) != 0)
			{
				psfi.dwAttributes = attributes;
			}
			if ((uFlags & SHGFI_SYSICONINDEX) == 0)
			{
				return new IntPtr(1);
			}
			bool folder = (attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) != 0;
			// Only three icons exist here, chosen by folder and open flag, whereas the shell gives
			// each file type its own icon.
			psfi.iIcon = !folder ? StandInImageList.File : (uFlags & SHGFI_OPENICON) != 0 ? StandInImageList.OpenFolder : StandInImageList.Folder;
			return StandInImageList.Handle((uFlags & SHGFI_SMALLICON) != 0);
		}

		static List<string> NameList(IntPtr list)
		{
			List<string> names = new List<string>();
			for (string name = Marshal.PtrToStringUni(list); list != IntPtr.Zero && name != ""; name = Marshal.PtrToStringUni(list))
			{
				names.Add(name.Replace('\\', '/'));
				list += (name.Length + 1) * 2;
			}
			return names;
		}

		static bool Confirm(ushort flags, ushort flag, string question)
		{
			return (flags & flag) != 0 || MessageBox.Show(question, "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes;
		}

		/// <summary>
		/// The new name of a rename whose target may hold wildcards: '?' keeps the source name's
		/// character at that place, '*' the rest of the source name before its extension.
		/// </summary>
		static string RenamedName(string source, string pattern)
		{
			string stem = Path.GetFileNameWithoutExtension(source);
			StringBuilder name = new StringBuilder();
			int at = 0;
			foreach (char c in pattern)
			{
				if (c == '*')
				{
					name.Append(at < stem.Length ? stem.Substring(at) : "");
					at = Math.Max(at, stem.Length);
				}
				else
				{
					name.Append(c != '?' ? c.ToString() : at < source.Length ? source[at].ToString() : "");
					at++;
				}
			}
			return name.ToString();
		}

		/// <summary>
		/// Moves, copies, deletes or renames the files of the double-NUL list pFrom. A copy or move
		/// goes into the folder pTo, or to the matching name of pTo under FOF_MULTIDESTFILES.
		/// </summary>
		public static int SHFileOperation(ref Win32Structs.SHFILEOPSTRUCT lpFileOp)
		{
			// hwnd, hNameMappings and lpszProgressTitle are never read and no progress window
			// appears, and flags not named here, such as FOF_WANTMAPPINGHANDLE, are ignored,
			// unlike the shell.
			const ushort MULTIDESTFILES = 0x1, NOCONFIRMATION = 0x10, ALLOWUNDO = 0x40, NOCONFIRMMKDIR = 0x200;
			List<string> sources = NameList(lpFileOp.pFrom);
			List<string> targets = NameList(lpFileOp.pTo);
			ushort flags = lpFileOp.fFlags;
			lpFileOp.fAnyOperationsAborted = 0;
			bool multiple = (flags & MULTIDESTFILES) != 0;
			if (sources.Count == 0 || lpFileOp.wFunc != (uint)Win32Flags.FileOperations.FO_DELETE && targets.Count < (multiple ? sources.Count : 1))
			{
				return 2;
			}
			try
			{
				for (int i = 0; i < sources.Count; i++)
				{
					string source = sources[i];
					if (!StandInPidl.Exists(source))
					{
						return 2;
					}
					switch ((Win32Flags.FileOperations)lpFileOp.wFunc)
					{
						case Win32Flags.FileOperations.FO_DELETE:
							if (!Confirm(flags, NOCONFIRMATION, "Delete " + source + "?"))
							{
								lpFileOp.fAnyOperationsAborted = 1;
							}
							else if ((flags & ALLOWUNDO) != 0)
							{
								StandInFiles.Trash(source);
							}
							else
							{
								StandInFiles.Remove(source);
							}
							break;
						case Win32Flags.FileOperations.FO_RENAME:
							string name = targets[0].IndexOf('/') < 0 ? Path.Combine(Path.GetDirectoryName(source), targets[0]) : targets[0];
							name = Path.Combine(Path.GetDirectoryName(name), RenamedName(Path.GetFileName(source), Path.GetFileName(name)));
							if (StandInPidl.Exists(name))
							{
								return 0xB7;
							}
							StandInFiles.Move(source, name);
							break;
						default:
							string folder = multiple ? Path.GetDirectoryName(targets[i]) : targets[0];
							if (!Directory.Exists(folder))
							{
								if (!Confirm(flags, NOCONFIRMMKDIR, "Create the folder " + folder + "?"))
								{
									lpFileOp.fAnyOperationsAborted = 1;
									continue;
								}
								Directory.CreateDirectory(folder);
							}
							string target = multiple ? targets[i] : Path.Combine(folder, Path.GetFileName(source));
							if (StandInPidl.Exists(target) && !Confirm(flags, NOCONFIRMATION, "Replace " + target + "?"))
							{
								lpFileOp.fAnyOperationsAborted = 1;
							}
							else if (lpFileOp.wFunc == (uint)Win32Flags.FileOperations.FO_MOVE)
							{
								StandInFiles.Move(source, target);
							}
							else
							{
								StandInFiles.Copy(source, target);
							}
							break;
					}
				}
			}
			catch (IOException)
			{
				return 0x402;
			}
			return 0;
		}

		/// <summary>Any change makes the open shell views list their folder again.</summary>
		public static void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2)
		{
			// All four arguments are ignored, so any notification relists every open view, whereas
			// the shell delivers the event and its items to the registered listeners.
			StandInShellView.RefreshOpenViews();
		}
	}

	/// <summary>
	/// The system image list: plain pictures of a file, a folder and an open folder, one list per
	/// size, known by a handle.
	/// </summary>
	static class StandInImageList
	{
		public const int File = 0, Folder = 1, OpenFolder = 2;

		static readonly ImageList small = Create(16);
		static readonly ImageList large = Create(32);
		static readonly IntPtr smallHandle = GCHandle.ToIntPtr(GCHandle.Alloc(small));
		static readonly IntPtr largeHandle = GCHandle.ToIntPtr(GCHandle.Alloc(large));

		static ImageList Create(int size)
		{
			ImageList list = new ImageList();
			list.ColorDepth = ColorDepth.Depth32Bit;
			list.ImageSize = new Size(size, size);
			Color[] colors = { Color.White, Color.Goldenrod, Color.Khaki };
			for (int i = 0; i < colors.Length; i++)
			{
				Bitmap bitmap = new Bitmap(size, size);
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					Rectangle body = i == File ? new Rectangle(size / 5, 1, size * 3 / 5, size - 2) : new Rectangle(1, size / 4, size - 2, size * 5 / 8);
					using (Brush brush = new SolidBrush(colors[i]))
					{
						g.FillRectangle(brush, body);
					}
					g.DrawRectangle(Pens.DimGray, body);
					if (i == OpenFolder)
					{
						g.DrawLine(Pens.DimGray, body.Left, body.Top + body.Height / 3, body.Right, body.Top + body.Height / 3);
					}
				}
				list.Images.Add(bitmap);
			}
			return list;
		}

		public static IntPtr Handle(bool smallIcons)
		{
			return smallIcons ? smallHandle : largeHandle;
		}

		public static ImageList FromHandle(IntPtr handle)
		{
			return handle == smallHandle ? small : handle == largeHandle ? large : null;
		}
	}
}
