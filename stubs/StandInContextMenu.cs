// Stand-in for the Windows shell and window manager, used because Mono on Linux has none: menus
// kept as tables, the shell's context menu for items, and SHFileOperation's work on real files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torridex.Win32Lib
{
	/// <summary>Menus as tables in memory, keyed by handle.</summary>
	static class StandInMenus
	{
		public class Entry
		{
			public uint Id;
			public string Text;
		}

		static readonly Dictionary<IntPtr, List<Entry>> menus = new Dictionary<IntPtr, List<Entry>>();
		static int next = 0x1000;

		public static IntPtr Create()
		{
			IntPtr handle = new IntPtr(next++);
			menus[handle] = new List<Entry>();
			return handle;
		}

		public static List<Entry> Get(IntPtr handle)
		{
			List<Entry> entries;
			return menus.TryGetValue(handle, out entries) ? entries : null;
		}

		public static bool Destroy(IntPtr handle)
		{
			return menus.Remove(handle);
		}
	}

	/// <summary>
	/// The context menu of some items of a folder. Its commands work on the real files: cut and
	/// copy fill an in-process clipboard, paste copies or moves into a folder, delete moves into
	/// the trash folder, empty clears the trash folder, properties opens a plain window.
	/// </summary>
	class StandInContextMenu
	{
		static readonly string[] texts = { "Empty Recycle Bin(&B)", "Cut(&T)", "Copy(&C)", "Paste(&P)", "Delete(&D)", "Properties(&R)" };
		static readonly string[] verbs = { "empty", "cut", "copy", "paste", "delete", "properties" };
		const int Empty = 0, Cut = 1, Copy = 2, Paste = 3, Delete = 4, Properties = 5;

		static readonly List<string> clipboard = new List<string>();
		static bool clipboardCut;

		private readonly List<string> paths;

		public StandInContextMenu(List<string> paths)
		{
			this.paths = paths;
		}

		bool Offers(int verb)
		{
			switch (verb)
			{
				case Empty:
					return paths.Count == 1 && paths[0] == ShellApi.TrashPath;
				case Paste:
					return paths.Count == 1 && Directory.Exists(paths[0]);
			}
			return true;
		}

		public uint QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
		{
			List<StandInMenus.Entry> menu = StandInMenus.Get(hmenu);
			int position = (int)Math.Min(indexMenu, (uint)menu.Count);
			for (int verb = 0; verb < texts.Length; verb++)
			{
				if (Offers(verb) && idCmdFirst + verb <= idCmdLast)
				{
					StandInMenus.Entry entry = new StandInMenus.Entry();
					entry.Id = idCmdFirst + (uint)verb;
					entry.Text = texts[verb];
					menu.Insert(position++, entry);
				}
			}
			return (uint)texts.Length;
		}

		/// <summary>lpVerb is an offset from idCmdFirst, or points to a verb string.</summary>
		public void InvokeCommand(ref Win32Structs.CMINVOKECOMMANDINFO pici)
		{
			long value = pici.lpVerb.ToInt64();
			int verb = value >= 0 && value < 0x10000 ? (int)value : Array.IndexOf(verbs, Marshal.PtrToStringAnsi(pici.lpVerb));
			if (verb < 0 || verb >= verbs.Length || !Offers(verb))
			{
				throw new ArgumentException("no such command");
			}
			switch (verb)
			{
				case Empty:
					foreach (string entry in Directory.GetFileSystemEntries(paths[0]))
					{
						StandInFiles.Remove(entry);
					}
					break;
				case Cut:
				case Copy:
					clipboard.Clear();
					clipboard.AddRange(paths);
					clipboardCut = verb == Cut;
					break;
				case Paste:
					foreach (string source in clipboard)
					{
						string target = Path.Combine(paths[0], Path.GetFileName(source));
						if (clipboardCut)
						{
							StandInFiles.Move(source, target);
						}
						else
						{
							StandInFiles.Copy(source, target);
						}
					}
					if (clipboardCut)
					{
						clipboard.Clear();
					}
					break;
				case Delete:
					foreach (string path in paths)
					{
						StandInFiles.Trash(path);
					}
					break;
				case Properties:
					ShowProperties(paths[0]);
					break;
			}
			if (verb == Empty || verb == Paste || verb == Delete)
			{
				// SHCNE_ALLEVENTS with flag 3, as SHFOP sends it: the open shell views show the change.
				ShellApi.SHChangeNotify(0x7FFFFFFF, 3, IntPtr.Zero, IntPtr.Zero);
			}
		}

		static void ShowProperties(string path)
		{
			FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
			List<string> names = StandInPidl.NamesOf(path);
			Form form = new Form();
			form.Text = info.Name + " Properties";
			form.ClientSize = new Size(360, 170);
			string[,] rows = {
				{ "Name", info.Name },
				{ "Type", StandInPidl.TypeName(names) },
				{ "Location", Path.GetDirectoryName(path) },
				{ "Size", info is FileInfo ? ((FileInfo)info).Length.ToString("n0") + " bytes" : "" },
				{ "Created", info.CreationTime.ToString() },
				{ "Modified", info.LastWriteTime.ToString() },
				{ "Accessed", info.LastAccessTime.ToString() } };
			for (int i = 0; i < rows.GetLength(0); i++)
			{
				Label label = new Label();
				label.Bounds = new Rectangle(10, 10 + 22 * i, 340, 20);
				label.Text = rows[i, 0] + ": " + rows[i, 1];
				form.Controls.Add(label);
			}
			form.Show();
		}

		#region native object
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr ppv);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate uint RefCountMethod(IntPtr self);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate uint QueryContextMenuMethod(IntPtr self, IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate int InvokeCommandMethod(IntPtr self, ref Win32Structs.CMINVOKECOMMANDINFO pici);

		static readonly Guid[] interfaces = {
			new Guid("00000000-0000-0000-C000-000000000046"), ShellGUIDs.IID_IContextMenu,
			typeof(IContextMenu2).GUID, typeof(IContextMenu3).GUID };
		static readonly Dictionary<IntPtr, StandInContextMenu> objects = new Dictionary<IntPtr, StandInContextMenu>();
		static readonly Delegate[] methods = {
			new QueryInterfaceMethod(delegate(IntPtr self, ref Guid iid, out IntPtr ppv)
			{
				ppv = Array.IndexOf(interfaces, iid) >= 0 ? self : IntPtr.Zero;
				return ppv == IntPtr.Zero ? unchecked((int)0x80004002) : 0;
			}),
			new RefCountMethod(delegate(IntPtr self) { return 1; }),
			new RefCountMethod(delegate(IntPtr self) { return 1; }),
			new QueryContextMenuMethod(delegate(IntPtr self, IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags)
			{
				return objects[self].QueryContextMenu(hmenu, indexMenu, idCmdFirst, idCmdLast, uFlags);
			}),
			new InvokeCommandMethod(delegate(IntPtr self, ref Win32Structs.CMINVOKECOMMANDINFO pici)
			{
				try
				{
					objects[self].InvokeCommand(ref pici);
					return 0;
				}
				catch (Exception e)
				{
					return Marshal.GetHRForException(e);
				}
			}) };
		static IntPtr vtable;

		/// <summary>
		/// A native COM object whose slots run this menu. Mono hands a managed object back through
		/// an interface out-parameter unwrapped, so the library could not release it; a native
		/// object comes back as a runtime-callable wrapper. It is never freed: wrappers may still
		/// release it while the runtime shuts down.
		/// </summary>
		public IntPtr ToComObject()
		{
			if (vtable == IntPtr.Zero)
			{
				vtable = Marshal.AllocHGlobal(IntPtr.Size * methods.Length);
				for (int i = 0; i < methods.Length; i++)
				{
					Marshal.WriteIntPtr(vtable, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
				}
			}
			IntPtr self = Marshal.AllocHGlobal(IntPtr.Size);
			Marshal.WriteIntPtr(self, vtable);
			objects[self] = this;
			return self;
		}
		#endregion
	}

	/// <summary>File work shared by SHFileOperation and the context menu.</summary>
	static class StandInFiles
	{
		public static void Copy(string source, string target)
		{
			if (Directory.Exists(source))
			{
				Directory.CreateDirectory(target);
				foreach (string entry in Directory.GetFileSystemEntries(source))
				{
					Copy(entry, Path.Combine(target, Path.GetFileName(entry)));
				}
			}
			else
			{
				File.Copy(source, target, true);
			}
		}

		public static void Move(string source, string target)
		{
			Remove(target);
			if (Directory.Exists(source))
			{
				Directory.Move(source, target);
			}
			else
			{
				File.Move(source, target);
			}
		}

		public static void Remove(string path)
		{
			if (Directory.Exists(path) && !StandInPidl.IsLink(path))
			{
				Directory.Delete(path, true);
			}
			else if (StandInPidl.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>Moves into the trash folder, under a new name when the name is taken there.</summary>
		public static void Trash(string path)
		{
			string trash = ShellApi.TrashPath;
			string name = Path.GetFileName(path);
			string target = Path.Combine(trash, name);
			for (int i = 2; StandInPidl.Exists(target); i++)
			{
				target = Path.Combine(trash, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
			}
			Move(path, target);
		}
	}
}
