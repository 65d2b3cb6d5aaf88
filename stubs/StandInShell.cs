// Stand-in for the Windows shell and window manager, used because Mono on Linux has none: the
// item ID lists and the shell folders and enumerators, all over the real file system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Item ID lists: each item is a ushort size, then its name in UTF-16 with a closing NUL; a zero
	/// size ends the list. The desktop is the empty list, the file-system root "/" (playing
	/// "Computer") stands under it, and each path segment below that is one item.
	/// </summary>
	static class StandInPidl
	{
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int S_FALSE = 1;

		public static IntPtr Create(IList<string> names)
		{
			int size = 2;
			foreach (string name in names)
			{
				size += 2 + (name.Length + 1) * 2;
			}
			IntPtr pidl = Marshal.AllocCoTaskMem(size);
			int offset = 0;
			foreach (string name in names)
			{
				Marshal.WriteInt16(pidl, offset, (short)(2 + (name.Length + 1) * 2));
				char[] chars = (name + "\0").ToCharArray();
				Marshal.Copy(chars, 0, pidl + offset + 2, chars.Length);
				offset += 2 + chars.Length * 2;
			}
			Marshal.WriteInt16(pidl, offset, 0);
			return pidl;
		}

		public static byte[] Bytes(IList<string> names)
		{
			IntPtr pidl = Create(names);
			byte[] bytes = ItemIDListManager.GetByteArray(pidl);
			Marshal.FreeCoTaskMem(pidl);
			return bytes;
		}

		public static List<string> Read(IntPtr pidl)
		{
			List<string> names = new List<string>();
			while (pidl != IntPtr.Zero)
			{
				int cb = (ushort)Marshal.ReadInt16(pidl);
				if (cb == 0)
				{
					break;
				}
				names.Add(Marshal.PtrToStringUni(pidl + 2));
				pidl += cb;
			}
			return names;
		}

		/// <summary>The address of the last item of a list; the list itself when it is empty.</summary>
		public static IntPtr Last(IntPtr pidl)
		{
			IntPtr last = pidl;
			for (int cb = (ushort)Marshal.ReadInt16(pidl); cb != 0; cb = (ushort)Marshal.ReadInt16(pidl))
			{
				last = pidl;
				pidl += cb;
			}
			return last;
		}

		public static string DesktopPath
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
		}

		public static string PathOf(IList<string> names)
		{
			if (names.Count == 0)
			{
				return DesktopPath;
			}
			string[] segments = new string[names.Count - 1];
			for (int i = 1; i < names.Count; i++)
			{
				segments[i - 1] = names[i];
			}
			return "/" + string.Join("/", segments);
		}

		/// <summary>The items of an absolute path, or null for a path that does not exist.</summary>
		public static List<string> NamesOf(string path)
		{
			path = Path.GetFullPath(path.Replace('\\', '/'));
			if (!Exists(path))
			{
				return null;
			}
			List<string> names = new List<string>();
			names.Add("/");
			foreach (string segment in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				names.Add(segment);
			}
			return names;
		}

		public static bool Exists(string path)
		{
			return File.Exists(path) || Directory.Exists(path) || IsLink(path);
		}

		public static bool IsLink(string path)
		{
			try
			{
				return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
			}
			catch
			{
				return false;
			}
		}

		public static string DisplayName(IList<string> names)
		{
			if (names.Count == 0)
			{
				return "Desktop";
			}
			if (names.Count == 1)
			{
				return "Computer";
			}
			return names[names.Count - 1];
		}

		/// <summary>"File folder" for folders, "TXT File" from an extension, else "File".</summary>
		public static string TypeName(IList<string> names)
		{
			string path = PathOf(names);
			if (names.Count < 2 || Directory.Exists(path))
			{
				return "File folder";
			}
			string extension = Path.GetExtension(path);
			return extension.Length > 1 ? extension.Substring(1).ToUpperInvariant() + " File" : "File";
		}

		/// <summary>Every attribute the stand-in knows for an item; callers mask what they asked.</summary>
		public static uint Attributes(IList<string> names)
		{
			const uint CANCOPY = 0x1, CANMOVE = 0x2, CANRENAME = 0x10, CANDELETE = 0x20, HASPROPSHEET = 0x40;
			const uint LINK = 0x10000, READONLY = 0x40000, HIDDEN = 0x80000, STREAM = 0x400000;
			const uint FILESYSANCESTOR = 0x10000000, FOLDER = 0x20000000, FILESYSTEM = 0x40000000, HASSUBFOLDER = 0x80000000;
			string path = PathOf(names);
			if (names.Count == 0)
			{
				return FOLDER | FILESYSANCESTOR | HASSUBFOLDER | HASPROPSHEET;
			}
			if (!Exists(path))
			{
				return 0;
			}
			uint attributes = FILESYSTEM | HASPROPSHEET | CANCOPY;
			if (names.Count > 1)
			{
				attributes |= CANMOVE | CANDELETE | CANRENAME;
			}
			if (Directory.Exists(path))
			{
				attributes |= FOLDER | FILESYSANCESTOR;
				try
				{
					if (Directory.GetDirectories(path).Length > 0)
					{
						attributes |= HASSUBFOLDER;
					}
				}
				catch
				{
				}
			}
			else
			{
				attributes |= STREAM;
			}
			// A leading dot makes an item hidden here; Windows goes by the file's hidden attribute
			// instead.
			if (names[names.Count - 1].StartsWith("."))
			{
				attributes |= HIDDEN;
			}
			// LINK marks a reparse point such as a symbolic link here, where Windows sets it for
			// shortcut files.
			if (IsLink(path))
			{
				attributes |= LINK;
			}
			if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
			{
				attributes |= READONLY;
			}
			return attributes;
		}

		public static Win32Structs.FILETIME FileTime(DateTime time)
		{
			long value = time.ToFileTime();
			Win32Structs.FILETIME fileTime = new Win32Structs.FILETIME();
			fileTime.dwLowDateTime = (uint)value;
			fileTime.dwHighDateTime = (uint)(value >> 32);
			return fileTime;
		}

		public static Win32Structs.WIN32_FIND_DATA FindData(string path)
		{
			FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
			Win32Structs.WIN32_FIND_DATA data = new Win32Structs.WIN32_FIND_DATA();
			data.dwFileAttributes = info.Attributes;
			data.ftCreationTime = FileTime(info.CreationTime);
			data.ftLastAccessTime = FileTime(info.LastAccessTime);
			data.ftLastWriteTime = FileTime(info.LastWriteTime);
			long size = info is FileInfo ? ((FileInfo)info).Length : 0;
			data.nFileSizeHigh = (uint)(size >> 32);
			data.nFileSizeLow = (uint)size;
			data.cFileName = info.Name;
			data.cAlternateFileName = "";
			return data;
		}

		public static IntPtr ComPointer(object stub, Type type)
		{
			return Marshal.GetComInterfaceForObject(stub, type);
		}
	}

	/// <summary>A folder of the stand-in namespace: the desktop (no names) or a directory.</summary>
	class StandInShellFolder : IShellFolder
	{
		const uint SHGDN_FORPARSING = 0x8000;
		const uint SHCONTF_FOLDERS = 0x20, SHCONTF_NONFOLDERS = 0x40, SHCONTF_INCLUDEHIDDEN = 0x80;

		public readonly List<string> Names;

		public StandInShellFolder(List<string> names)
		{
			Names = names;
		}

		public string Path
		{
			get { return StandInPidl.PathOf(Names); }
		}

		public List<string> Child(IntPtr pidl)
		{
			List<string> names = new List<string>(Names);
			names.AddRange(StandInPidl.Read(pidl));
			return names;
		}

		public void ParseDisplayName(IntPtr hwnd, IntPtr pbc, string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes)
		{
			string name = pszDisplayName.Replace('\\', '/');
			List<string> full = StandInPidl.NamesOf(name.StartsWith("/") ? name : Path + "/" + name);
			if (full == null || full.Count < Names.Count || Names.Count > 0 && !StandInPidl.PathOf(full).StartsWith(Path.TrimEnd('/') + "/"))
			{
				throw new FileNotFoundException(pszDisplayName);
			}
			List<string> relative = full.GetRange(Names.Count, full.Count - Names.Count);
			ppidl = StandInPidl.Create(relative);
			pchEaten = (uint)pszDisplayName.Length;
			pdwAttributes &= StandInPidl.Attributes(full);
		}

		public int EnumObjects(IntPtr hwnd, uint grfFlags, out IntPtr ppenumIDList)
		{
			List<string> items = new List<string>();
			// The desktop lists only the file-system root here; the Windows desktop also lists the
			// files of the desktop folder and items such as the user's folders.
			if (Names.Count == 0)
			{
				if ((grfFlags & SHCONTF_FOLDERS) != 0)
				{
					items.Add("/");
				}
			}
			else
			{
				List<string> entries = new List<string>(Directory.GetFileSystemEntries(Path));
				entries.Sort(StringComparer.Ordinal);
				foreach (string entry in entries)
				{
					string name = System.IO.Path.GetFileName(entry);
					bool folder = Directory.Exists(entry);
					if ((grfFlags & (folder ? SHCONTF_FOLDERS : SHCONTF_NONFOLDERS)) == 0)
					{
						continue;
					}
					if (name.StartsWith(".") && (grfFlags & SHCONTF_INCLUDEHIDDEN) == 0)
					{
						continue;
					}
					items.Add(name);
				}
			}
			ppenumIDList = StandInPidl.ComPointer(new StandInEnumIDList(items), typeof(IEnumIDList));
			return Win32Flags.S_OK;
		}

		public void BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv)
		{
			List<string> names = Child(pidl);
			if (names.Count > 1 && !Directory.Exists(StandInPidl.PathOf(names)))
			{
				throw new DirectoryNotFoundException(StandInPidl.PathOf(names));
			}
			ppv = StandInPidl.ComPointer(new StandInShellFolder(names), typeof(IShellFolder));
		}

		public void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv)
		{
			// Throws for every request, where Windows binds a file item to a stream or storage.
			throw new NotImplementedException();
		}

		/// <summary>Folders first, then names ignoring case, level by level.</summary>
		public int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2)
		{
			// lParam is ignored, so the order is always by name; Windows sorts by the column named
			// in lParam's low word.
			List<string> names1 = StandInPidl.Read(pidl1);
			List<string> names2 = StandInPidl.Read(pidl2);
			List<string> path1 = new List<string>(Names);
			List<string> path2 = new List<string>(Names);
			int result = 0;
			for (int i = 0; result == 0 && i < Math.Min(names1.Count, names2.Count); i++)
			{
				path1.Add(names1[i]);
				path2.Add(names2[i]);
				bool folder1 = path1.Count < 2 || Directory.Exists(StandInPidl.PathOf(path1));
				bool folder2 = path2.Count < 2 || Directory.Exists(StandInPidl.PathOf(path2));
				result = folder1 == folder2 ? string.Compare(names1[i], names2[i], StringComparison.OrdinalIgnoreCase) : folder1 ? -1 : 1;
			}
			if (result == 0)
			{
				result = names1.Count - names2.Count;
			}
			return Math.Sign(result) & 0xFFFF;
		}

		public void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv)
		{
			ppv = StandInPidl.ComPointer(new StandInShellView(this), typeof(IShellView));
		}

		public void GetAttributesOf(uint cidl, IntPtr[] apidl, ref uint rgfInOut)
		{
			uint attributes = rgfInOut;
			for (int i = 0; i < cidl; i++)
			{
				attributes &= StandInPidl.Attributes(Child(apidl[i]));
			}
			rgfInOut = attributes;
		}

		/// <summary>Gives the context menu of the cidl items whose lists start at apidl.</summary>
		public unsafe void GetUIObjectOf(IntPtr hwndOwner, int cidl, ref IntPtr apidl, ref Guid riid, out int rgfReserved, ref IUnknown ppv)
		{
			rgfReserved = 0;
			// Only IContextMenu is handed out and any other interface throws, where Windows also
			// gives items an IDataObject, IExtractIcon or IDropTarget.
			if (riid != ShellGUIDs.IID_IContextMenu)
			{
				throw new InvalidCastException(riid.ToString());
			}
			List<string> paths = new List<string>();
			fixed (IntPtr* first = &apidl)
			{
				for (int i = 0; i < cidl; i++)
				{
					paths.Add(StandInPidl.PathOf(Child(first[i])));
				}
			}
			IntPtr menu = new StandInContextMenu(paths).ToComObject();
			ppv = (IUnknown)Marshal.GetTypedObjectForIUnknown(menu, ShellFunctions.GetShellFolderType());
		}

		public void GetDisplayNameOf(IntPtr pidl, uint uFlags, out Win32Structs.STRRET pName)
		{
			List<string> names = Child(pidl);
			// Any parsing request gives the full path, even with SHGDN_INFOLDER, where Windows
			// gives the name relative to the folder.
			string name = (uFlags & SHGDN_FORPARSING) != 0 ? StandInPidl.PathOf(names) : StandInPidl.DisplayName(names);
			pName = new Win32Structs.STRRET();
			pName.pOleStr = Marshal.StringToCoTaskMemUni(name);
		}

		public void SetNameOf(IntPtr hwnd, IntPtr pidl, string pszName, uint uFlags, out IntPtr ppidlOut)
		{
			string from = StandInPidl.PathOf(Child(pidl));
			string to = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(from), pszName);
			if (StandInPidl.Exists(to))
			{
				throw new IOException(to + " exists");
			}
			if (Directory.Exists(from))
			{
				Directory.Move(from, to);
			}
			else
			{
				File.Move(from, to);
			}
			List<string> relative = StandInPidl.Read(pidl);
			relative[relative.Count - 1] = pszName;
			ppidlOut = StandInPidl.Create(relative);
		}
	}

	class StandInEnumIDList : IEnumIDList
	{
		private readonly List<string> items;
		private int next;

		public StandInEnumIDList(List<string> items)
		{
			this.items = items;
		}

		public int Next(uint celt, out IntPtr rgelt, ref uint pceltFetched)
		{
			if (next >= items.Count)
			{
				rgelt = IntPtr.Zero;
				pceltFetched = 0;
				return StandInPidl.S_FALSE;
			}
			// One item comes back per call whatever celt asks for, where Windows fills up to celt
			// items.
			rgelt = StandInPidl.Create(new string[] { items[next++] });
			pceltFetched = 1;
			return Win32Flags.S_OK;
		}
	}
}
