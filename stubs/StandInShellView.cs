// Stand-in for the Windows shell and window manager, used because Mono on Linux has none: the
// shell's folder view (a ListView in a container inside the browser's window) and the data
// object that hands its items out as a "Shell IDList Array".
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torridex.Win32Lib
{
	class StandInShellView : IShellView, IFolderView
	{
		const uint E_NOTIMPL = 0x80004001;
		const uint SVGIO_SELECTION = 0x1;
		const uint SVSI_SELECT = 0x1, SVSI_DESELECTOTHERS = 0x4, SVSI_ENSUREVISIBLE = 0x8, SVSI_FOCUSED = 0x10;
		const int WM_NOTIFY = 0x4E;

		/// <summary>The views with a window, which SHChangeNotify lists again.</summary>
		static readonly List<StandInShellView> open = new List<StandInShellView>();

		private readonly StandInShellFolder folder;
		private Win32Structs.FOLDERSETTINGS settings;
		private IShellBrowser browser;
		private Panel container;
		private ListView list;

		public StandInShellView(StandInShellFolder folder)
		{
			this.folder = folder;
		}

		public uint GetWindow(out IntPtr windowHandle)
		{
			windowHandle = container == null ? IntPtr.Zero : container.Handle;
			return 0;
		}

		public uint ContextSensitiveHelp(bool fEnterMode)
		{
			return E_NOTIMPL;
		}

		public uint TranslateAcceleratorA(ref Message Msg)
		{
			// No key is ever handled here; the Windows view handles keys such as Delete or F2
			// itself.
			return 1;
		}

		public uint EnableModeless(bool enable)
		{
			return E_NOTIMPL;
		}

		public uint UIActivate(Win32Flags.SVUIA_STATUS activtionState)
		{
			return 0;
		}

		/// <summary>Lists the folder again, offering each item to the browser first.</summary>
		public uint Refresh()
		{
			ICommDlgBrowser dialog = browser as ICommDlgBrowser;
			IntPtr enumerator;
			// Hidden items are listed only for a common-dialog browser, where Windows follows the
			// user's setting for hidden files.
			folder.EnumObjects(IntPtr.Zero, 0x20 | 0x40 | (dialog != null ? 0x80u : 0u), out enumerator);
			IEnumIDList items = (IEnumIDList)Marshal.GetObjectForIUnknown(enumerator);
			list.BeginUpdate();
			list.Items.Clear();
			IntPtr pidl;
			uint fetched = 0;
			while (items.Next(1, out pidl, ref fetched) == Win32Flags.S_OK)
			{
				try
				{
					if (dialog == null || dialog.IncludeObject(this, pidl) == 0)
					{
						list.Items.Add(Row(StandInPidl.Read(pidl)[0]));
					}
				}
				finally
				{
					Marshal.FreeCoTaskMem(pidl);
				}
			}
			list.EndUpdate();
			return 0;
		}

		/// <summary>Lists the folder of each open view again; a view whose folder is gone keeps its rows.</summary>
		public static void RefreshOpenViews()
		{
			foreach (StandInShellView view in open.ToArray())
			{
				if (view.folder.Names.Count == 0 || Directory.Exists(view.folder.Path))
				{
					view.Refresh();
				}
			}
		}

		ListViewItem Row(string name)
		{
			List<string> names = new List<string>(folder.Names);
			names.Add(name);
			string path = StandInPidl.PathOf(names);
			bool isFolder = Directory.Exists(path);
			ListViewItem row = new ListViewItem(new string[] {
				StandInPidl.DisplayName(names),
				isFolder ? "" : SHFOP.formatKBSize(new FileInfo(path).Length),
				StandInPidl.TypeName(names),
				File.GetLastWriteTime(path).ToString("g") });
			row.Tag = name;
			row.ImageIndex = isFolder ? StandInImageList.Folder : StandInImageList.File;
			return row;
		}

		/// <summary>
		/// Puts a container holding the item list into the control behind the browser's window.
		/// </summary>
		public uint CreateViewWindow(IShellView previousShellView, ref Win32Structs.FOLDERSETTINGS folderSetting, IShellBrowser shellBrowser, ref Win32Structs.RECT bounds, ref IntPtr handleOfCreatedWindow)
		{
			settings = folderSetting;
			browser = shellBrowser;
			IntPtr owner;
			browser.GetWindow(out owner);
			container = new Panel();
			container.Bounds = System.Drawing.Rectangle.FromLTRB(bounds.left, bounds.top, bounds.right, bounds.bottom);
			list = new ListView();
			list.Dock = DockStyle.Fill;
			list.HideSelection = false;
			// Indexes follow FOLDERVIEWMODE; thumbnail, tile and later modes fall back to large
			// icons here, where Windows shows them as asked.
			View[] views = { View.LargeIcon, View.LargeIcon, View.SmallIcon, View.List, View.Details };
			list.View = settings.ViewMode < views.Length ? views[settings.ViewMode] : View.LargeIcon;
			foreach (string column in new string[] { "Name", "Size", "Type", "Modified" })
			{
				list.Columns.Add(column, column == "Name" ? 160 : 90);
			}
			list.SmallImageList = StandInImageList.FromHandle(StandInImageList.Handle(true));
			list.LargeImageList = StandInImageList.FromHandle(StandInImageList.Handle(false));
			list.ItemSelectionChanged += delegate(object sender, ListViewItemSelectionChangedEventArgs e)
			{
				uint state = (e.IsSelected ? (uint)Win32Enums.LVIS.SELECTED : 0) | (e.Item.Focused ? (uint)Win32Enums.LVIS.FOCUSED : 0);
				Win32Api.Notify(container, WM_NOTIFY, Win32Api.ItemChanged(list, e.ItemIndex, state));
			};
			list.ItemActivate += delegate { DefaultCommand(); };
			list.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Return)
				{
					DefaultCommand();
				}
			};
			container.Controls.Add(list);
			Control.FromHandle(owner).Controls.Add(container);
			Refresh();
			open.Add(this);
			handleOfCreatedWindow = container.Handle;
			return 0;
		}

		/// <summary>A double click or Enter goes to the browser's OnDefaultCommand.</summary>
		public void DefaultCommand()
		{
			ICommDlgBrowser dialog = browser as ICommDlgBrowser;
			if (dialog != null)
			{
				dialog.OnDefaultCommand(this);
			}
		}

		public uint DestroyViewWindow()
		{
			open.Remove(this);
			if (container != null)
			{
				container.Dispose();
				container = null;
			}
			return 0;
		}

		public uint GetCurrentInfo(ref Win32Structs.FOLDERSETTINGS pfs)
		{
			pfs = settings;
			return 0;
		}

		public uint AddPropertySheetPages(uint reserved, IntPtr functionPointer, IntPtr lparam)
		{
			return E_NOTIMPL;
		}

		public uint SaveViewState()
		{
			// Nothing is saved here, where Windows stores the view's state for the folder.
			return 0;
		}

		public uint SelectItem(IntPtr pidlItem, uint flags)
		{
			string name = StandInPidl.Read(pidlItem)[0];
			foreach (ListViewItem row in list.Items)
			{
				if ((string)row.Tag == name)
				{
					SelectItem(row.Index, flags);
					return 0;
				}
			}
			return unchecked((uint)StandInPidl.E_FAIL);
		}

		public uint GetItemObject(uint AspectOfView, ref Guid riid, ref IntPtr ppv)
		{
			// riid is not checked: an IDataObject comes back for any request, where Windows also
			// hands out interfaces such as IContextMenu for the items.
			Items(AspectOfView, ref riid, ref ppv);
			return 0;
		}

		public void GetCurrentViewMode(out uint pViewMode)
		{
			pViewMode = settings.ViewMode;
		}

		public void SetCurrentViewMode(uint ViewMode)
		{
			// This and the other IFolderView members that throw here are carried out by the
			// Windows view.
			throw new NotImplementedException();
		}

		public void GetFolder(ref Guid riid, out IntPtr ppv)
		{
			throw new NotImplementedException();
		}

		public void Item(int iItemIndex, out IntPtr ppidl)
		{
			throw new NotImplementedException();
		}

		public void ItemCount(uint uFlags, out int pcItems)
		{
			pcItems = (uFlags & SVGIO_SELECTION) != 0 ? list.SelectedIndices.Count : list.Items.Count;
		}

		/// <summary>All items, or only the selected ones, in view order.</summary>
		public void Items(uint uFlags, ref Guid riid, ref IntPtr ppv)
		{
			List<string> names = new List<string>();
			foreach (ListViewItem row in list.Items)
			{
				if ((uFlags & SVGIO_SELECTION) == 0 || row.Selected)
				{
					names.Add((string)row.Tag);
				}
			}
			ppv = StandInPidl.ComPointer(new StandInDataObject(folder.Names, names), typeof(IDataObject));
		}

		public void GetSelectionMarkedItem(out int piItem)
		{
			throw new NotImplementedException();
		}

		public void GetFocusedItem(out int piItem)
		{
			piItem = list.FocusedItem == null ? -1 : list.FocusedItem.Index;
		}

		public void GetItemPosition(IntPtr pidl, out Win32Structs.POINT ppt)
		{
			throw new NotImplementedException();
		}

		public void GetSpacing(ref Win32Structs.POINT ppt)
		{
			throw new NotImplementedException();
		}

		public void GetDefaultSpacing(out Win32Structs.POINT ppt)
		{
			throw new NotImplementedException();
		}

		public void GetAutoArrange()
		{
			throw new NotImplementedException();
		}

		public void SelectItem(int iItem, uint dwFlags)
		{
			if ((dwFlags & SVSI_DESELECTOTHERS) != 0)
			{
				list.SelectedIndices.Clear();
			}
			ListViewItem row = list.Items[iItem];
			row.Selected = (dwFlags & SVSI_SELECT) != 0 || (dwFlags & SVSI_FOCUSED) != 0 && row.Selected;
			if ((dwFlags & SVSI_FOCUSED) != 0)
			{
				list.FocusedItem = row;
			}
			if ((dwFlags & SVSI_ENSUREVISIBLE) != 0)
			{
				row.EnsureVisible();
			}
		}
	}

	/// <summary>
	/// Holds a folder and some of its items, and hands them out as a CIDA in HGLOBAL memory: the
	/// item count, the offsets, the folder's full list, then each item's relative list.
	/// </summary>
	class StandInDataObject : IDataObject
	{
		const uint DV_E_FORMATETC = 0x80040064;

		private readonly List<string> folder;
		private readonly List<string> items;

		public StandInDataObject(List<string> folder, List<string> items)
		{
			this.folder = folder;
			this.items = items;
		}

		public uint QueryGetData(ref Win32Structs.FORMATETC format)
		{
			// Only the Shell IDList Array in HGLOBAL memory is offered, where the Windows data
			// object also gives formats such as CF_HDROP.
			bool ok = format.cfFormat == Win32Api.RegisterClipboardFormat("Shell IDList Array") && (format.tymed & Win32Flags.TYMED.TYMED_HGLOBAL) != 0;
			return ok ? 0 : DV_E_FORMATETC;
		}

		public uint GetData(ref Win32Structs.FORMATETC format, ref Win32Structs.STGMEDIUM medium)
		{
			if (QueryGetData(ref format) != 0)
			{
				return DV_E_FORMATETC;
			}
			List<byte[]> lists = new List<byte[]>();
			lists.Add(StandInPidl.Bytes(folder));
			foreach (string item in items)
			{
				lists.Add(StandInPidl.Bytes(new string[] { item }));
			}
			int offset = 4 * (lists.Count + 1);
			int size = offset;
			foreach (byte[] list in lists)
			{
				size += list.Length;
			}
			IntPtr block = Marshal.AllocHGlobal(size);
			Marshal.WriteInt32(block, items.Count);
			for (int i = 0; i < lists.Count; i++)
			{
				Marshal.WriteInt32(block, 4 * (i + 1), offset);
				Marshal.Copy(lists[i], 0, block + offset, lists[i].Length);
				offset += lists[i].Length;
			}
			medium.tymed = Win32Flags.TYMED.TYMED_HGLOBAL;
			medium.hGlobal = block;
			medium.pUnkForRelease = IntPtr.Zero;
			return 0;
		}

		public uint GetDataHere(ref Win32Structs.FORMATETC format, ref Win32Structs.STGMEDIUM medium)
		{
			return 0x80004001;
		}
	}
}
