// Stand-in for the Windows shell and window manager (user32, kernel32, ole32, comctl32), used
// because Mono on Linux has none. List-view and tree-view messages are carried out on Mono's own
// controls, with the notifications comctl32 would send; other messages go to Mono's dispatch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Torridex.Win32Lib
{
	public static class Win32Api
	{
		const uint LVM_SETIMAGELIST = 0x1003, LVM_GETITEMCOUNT = 0x1004, LVM_GETITEM = 0x1005, LVM_SETITEM = 0x1006;
		const uint LVM_DELETEALLITEMS = 0x1009, LVM_GETNEXTITEM = 0x100C, LVM_SETITEMSTATE = 0x102B, LVM_SETITEMCOUNT = 0x102F;
		const uint TVM_SETIMAGELIST = 0x1109, TVM_SETITEM = 0x110D;
		const int OCM_NOTIFY = 0x204E;
		const uint LVN_GETDISPINFOW = 0xFFFFFF4F, LVN_DELETEALLITEMS = 0xFFFFFF98, LVN_ITEMCHANGED = 0xFFFFFF9B;
		const uint LVIS_FOCUSED = 0x1, LVIS_SELECTED = 0x2, LVIF_STATE = 0x8;

		static readonly ConditionalWeakTable<ListView, object> hooked = new ConditionalWeakTable<ListView, object>();

		/// <summary>Mono's own message dispatch, which also reaches NativeWindow subclasses.</summary>
		public static IntPtr Dispatch(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return (IntPtr)xplatSend.Invoke(null, new object[] { hWnd, Enum.ToObject(msgType, msg), wParam, lParam });
		}

		static readonly Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
		static readonly MethodInfo xplatSend = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage",
			BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);

		/// <summary>Sends a WM_NOTIFY-style structure to a control the way its parent reflects it.</summary>
		public static void Notify(Control control, int msg, object nmhdr)
		{
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(nmhdr));
			try
			{
				Marshal.StructureToPtr(nmhdr, p, false);
				Dispatch(control.Handle, msg, IntPtr.Zero, p);
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
		}

		public static Win32Structs.NMLISTVIEW ItemChanged(Control control, int index, uint newState)
		{
			Win32Structs.NMLISTVIEW nm = new Win32Structs.NMLISTVIEW();
			nm.hdr.hwndFrom = control.Handle;
			nm.hdr.code = LVN_ITEMCHANGED;
			nm.iItem = index;
			nm.uNewState = newState;
			nm.uChanged = LVIF_STATE;
			return nm;
		}

		static uint StateOf(ListView list, int index)
		{
			uint state = list.SelectedIndices.Contains(index) ? LVIS_SELECTED : 0;
			if (list.FocusedItem != null && list.FocusedItem.Index == index)
			{
				state |= LVIS_FOCUSED;
			}
			return state;
		}

		/// <summary>Once per list: selection changes are sent on as LVN_ITEMCHANGED.</summary>
		static ListView Hook(ListView list)
		{
			object unused;
			if (!hooked.TryGetValue(list, out unused))
			{
				hooked.Add(list, null);
				list.ItemSelectionChanged += delegate(object sender, ListViewItemSelectionChangedEventArgs e)
				{
					Notify(list, OCM_NOTIFY, ItemChanged(list, e.ItemIndex, StateOf(list, e.ItemIndex)));
				};
				list.VirtualItemsSelectionRangeChanged += delegate(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
				{
					for (int i = e.StartIndex; i <= e.EndIndex; i++)
					{
						Notify(list, OCM_NOTIFY, ItemChanged(list, i, StateOf(list, i)));
					}
				};
				list.RetrieveVirtualItem += delegate(object sender, RetrieveVirtualItemEventArgs e)
				{
					e.Item = DisplayInfo(list, e.ItemIndex);
				};
			}
			return list;
		}

		/// <summary>Asks the list's owner for a row through LVN_GETDISPINFOW, one column at a time.</summary>
		static ListViewItem DisplayInfo(ListView list, int index)
		{
			int columns = Math.Max(1, list.Columns.Count);
			string[] texts = new string[columns];
			int image = -1;
			IntPtr buffer = Marshal.AllocHGlobal(Win32Flags.MAX_PATH * 2);
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32Structs.LV_DISPINFO)));
			try
			{
				for (int column = 0; column < columns; column++)
				{
					Marshal.WriteInt16(buffer, 0);
					Win32Structs.LV_DISPINFO info = new Win32Structs.LV_DISPINFO();
					info.hdr.hwndFrom = list.Handle;
					info.hdr.code = LVN_GETDISPINFOW;
					info.item.mask = Win32Flags.LVIF.LVIF_TEXT | (column == 0 ? Win32Flags.LVIF.LVIF_IMAGE : 0);
					info.item.iItem = index;
					info.item.iSubItem = column;
					info.item.iImage = -1;
					info.item.pszText = buffer;
					info.item.cchTextMax = Win32Flags.MAX_PATH;
					Marshal.StructureToPtr(info, p, false);
					Dispatch(list.Handle, OCM_NOTIFY, IntPtr.Zero, p);
					info = (Win32Structs.LV_DISPINFO)Marshal.PtrToStructure(p, typeof(Win32Structs.LV_DISPINFO));
					texts[column] = Marshal.PtrToStringUni(buffer);
					if (column == 0)
					{
						image = info.item.iImage;
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(p);
				Marshal.FreeHGlobal(buffer);
			}
			ListViewItem item = new ListViewItem(texts);
			item.ImageIndex = image;
			return item;
		}

		static int Count(ListView list)
		{
			return list.VirtualMode ? list.VirtualListSize : list.Items.Count;
		}

		public static IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam)
		{
			Control control = Control.FromHandle(hWnd);
			ImageList images = StandInImageList.FromHandle(lParam);
			if (msg == LVM_SETIMAGELIST && control is ListView)
			{
				if (wParam == 0)
				{
					((ListView)control).LargeImageList = images;
				}
				else
				{
					((ListView)control).SmallImageList = images;
				}
				return IntPtr.Zero;
			}
			if (msg == TVM_SETIMAGELIST && control is TreeView)
			{
				((TreeView)control).ImageList = images;
				return IntPtr.Zero;
			}
			return Dispatch(hWnd, (int)msg, new IntPtr(wParam), lParam);
		}

		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam)
		{
			ListView list = Control.FromHandle(hWnd) as ListView;
			if (list == null)
			{
				return (int)Dispatch(hWnd, (int)msg, new IntPtr(wParam), new IntPtr(lParam));
			}
			Hook(list);
			switch (msg)
			{
				case LVM_GETITEMCOUNT:
					return Count(list);
				case LVM_SETITEMCOUNT:
					list.VirtualMode = true;
					list.VirtualListSize = wParam;
					return 1;
				case LVM_DELETEALLITEMS:
					Win32Structs.NMLISTVIEW nm = ItemChanged(list, -1, 0);
					nm.hdr.code = LVN_DELETEALLITEMS;
					Notify(list, OCM_NOTIFY, nm);
					list.SelectedIndices.Clear();
					if (list.VirtualMode)
					{
						list.VirtualListSize = 0;
					}
					else
					{
						list.Items.Clear();
					}
					return 1;
				case LVM_GETNEXTITEM:
					int focused = (lParam & LVIS_FOCUSED) != 0 && list.FocusedItem != null ? list.FocusedItem.Index : -1;
					for (int i = wParam + 1; i < Count(list); i++)
					{
						if (((lParam & LVIS_SELECTED) == 0 || list.SelectedIndices.Contains(i)) && ((lParam & LVIS_FOCUSED) == 0 || i == focused))
						{
							return i;
						}
					}
					return -1;
			}
			return (int)Dispatch(hWnd, (int)msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.LVITEM lParam)
		{
			ListView list = Hook((ListView)Control.FromHandle(hWnd));
			int index = msg == LVM_SETITEMSTATE ? wParam : lParam.iItem;
			if (index < -1 || index >= Count(list))
			{
				return 0;
			}
			switch (msg)
			{
				// Only state and image are filled in; comctl32 would also copy the item text when
				// LVIF_TEXT is in the mask.
				case LVM_GETITEM:
					lParam.state = StateOf(list, index) & lParam.stateMask;
					if ((lParam.mask & Win32Flags.LVIF.LVIF_IMAGE) != 0)
					{
						lParam.iImage = list.Items[index].ImageIndex;
					}
					return 1;
				case LVM_SETITEM:
				case LVM_SETITEMSTATE:
					// LVM_SETITEM applies only the state bits here; text, image and other masked
					// fields are ignored, where comctl32 would set them.
					if (msg == LVM_SETITEM && (lParam.mask & Win32Flags.LVIF.LVIF_STATE) == 0)
					{
						return 1;
					}
					for (int i = index == -1 ? 0 : index; i < (index == -1 ? Count(list) : index + 1); i++)
					{
						if ((lParam.stateMask & LVIS_SELECTED) != 0)
						{
							list.Items[i].Selected = (lParam.state & LVIS_SELECTED) != 0;
						}
						if ((lParam.stateMask & LVIS_FOCUSED) != 0 && (lParam.state & LVIS_FOCUSED) != 0)
						{
							list.FocusedItem = list.Items[i];
							Notify(list, OCM_NOTIFY, ItemChanged(list, i, StateOf(list, i)));
						}
					}
					return 1;
			}
			return 0;
		}

		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.LVTILEINFO lParam)
		{
			// Tile info is ignored and 0 returned, whereas comctl32 applies it and returns nonzero
			// on success.
			return 0;
		}

		/// <summary>TVM_SETITEM: Mono's tree shows an expand button only for nodes that have children.</summary>
		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.TVITEM lParam)
		{
			TreeView tree = Control.FromHandle(hWnd) as TreeView;
			// Only checks that the node exists; none of the item's masked fields are applied,
			// unlike comctl32.
			return msg == TVM_SETITEM && tree != null && TreeNode.FromHandle(tree, lParam.hItem) != null ? 1 : 0;
		}

		public static int Sort(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.TVSORTCB lParam)
		{
			// The children are not sorted and 0 is returned, whereas comctl32 sorts them with the
			// callback.
			return 0;
		}

		public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
			{
				return false;
			}
			// Only SWP_NOMOVE (0x2) and SWP_NOSIZE (0x1) are honoured here; the z-order argument
			// and other flags are ignored, unlike user32.
			if ((uFlags & 0x2) == 0)
			{
				control.Location = new System.Drawing.Point(x, y);
			}
			if ((uFlags & 0x1) == 0)
			{
				control.Size = new System.Drawing.Size(cx, cy);
			}
			return true;
		}

		public static IntPtr CreatePopupMenu()
		{
			return StandInMenus.Create();
		}

		public static bool DestroyMenu(IntPtr hMenu)
		{
			return StandInMenus.Destroy(hMenu);
		}

		public static int GetMenuItemCount(IntPtr hMenu)
		{
			List<StandInMenus.Entry> menu = StandInMenus.Get(hMenu);
			return menu == null ? -1 : menu.Count;
		}

		/// <summary>Entries are enabled strings, so the state is 0; 0xFFFFFFFF for no such entry.</summary>
		public static uint GetMenuState(IntPtr hMenu, uint uId, uint uFlags)
		{
			return Entry(hMenu, uId, uFlags) == null ? 0xFFFFFFFF : 0;
		}

		public static int GetMenuString(IntPtr hMenu, uint uIDItem, StringBuilder lpString, int nMaxCount, uint uFlag)
		{
			StandInMenus.Entry entry = Entry(hMenu, uIDItem, uFlag);
			if (entry == null || nMaxCount <= 0)
			{
				return 0;
			}
			string text = entry.Text.Length < nMaxCount ? entry.Text : entry.Text.Substring(0, nMaxCount - 1);
			lpString.Length = 0;
			lpString.Append(text);
			return text.Length;
		}

		public static uint GetMenuItemID(IntPtr hMenu, int nPos)
		{
			StandInMenus.Entry entry = Entry(hMenu, (uint)nPos, 0x400);
			return entry == null ? 0xFFFFFFFF : entry.Id;
		}

		/// <summary>MF_BYPOSITION (0x400) picks an entry by position, otherwise by id.</summary>
		static StandInMenus.Entry Entry(IntPtr hMenu, uint item, uint flags)
		{
			List<StandInMenus.Entry> menu = StandInMenus.Get(hMenu);
			if (menu == null)
			{
				return null;
			}
			if ((flags & 0x400) != 0)
			{
				return item < menu.Count ? menu[(int)item] : null;
			}
			return menu.Find(entry => entry.Id == item);
		}

		/// <summary>
		/// Shows the menu as a context menu at the screen point and waits until it closes; returns
		/// the chosen id (the library always asks TPM_RETURNCMD), or 0 when Escape or a click
		/// outside closes it. While it is open the owner's ContextMenuStrip is this menu.
		/// </summary>
		public static uint TrackPopupMenuEx(IntPtr hMenu, Win32Flags.TPM uFlags, int x, int y, IntPtr hWnd, IntPtr lptpm)
		{
			// Alignment flags in uFlags and lptpm are ignored here; the menu is only shown at the
			// point.
			uint chosen = 0;
			Control owner = Control.FromHandle(hWnd);
			ContextMenuStrip strip = new ContextMenuStrip();
			foreach (StandInMenus.Entry entry in StandInMenus.Get(hMenu))
			{
				uint id = entry.Id;
				strip.Items.Add(entry.Text).Click += delegate
				{
					chosen = id;
					strip.Close();
				};
			}
			ContextMenuStrip ownerStrip = owner == null ? null : owner.ContextMenuStrip;
			if (owner != null)
			{
				owner.ContextMenuStrip = strip;
			}
			PopupCloser closer = new PopupCloser(strip);
			Application.AddMessageFilter(closer);
			try
			{
				strip.Show(new System.Drawing.Point(x, y));
				while (strip.Visible)
				{
					Application.DoEvents();
				}
			}
			finally
			{
				Application.RemoveMessageFilter(closer);
				if (owner != null)
				{
					owner.ContextMenuStrip = ownerStrip;
				}
				strip.Dispose();
			}
			return chosen;
		}

		/// <summary>Finds the first entry that matches a path, which may end in a wildcard.</summary>
		public static IntPtr FindFirstFile(string lpFileName, out Win32Structs.WIN32_FIND_DATA lpFindFileData)
		{
			lpFindFileData = new Win32Structs.WIN32_FIND_DATA();
			string path = lpFileName.Replace('\\', '/');
			string name = Path.GetFileName(path);
			if (name.IndexOfAny(new char[] { '*', '?' }) != -1)
			{
				string[] entries = Directory.Exists(Path.GetDirectoryName(path)) ? Directory.GetFileSystemEntries(Path.GetDirectoryName(path), name) : new string[0];
				if (entries.Length == 0)
				{
					return Win32Const.INVALID_HANDLE_VALUE;
				}
				// Wildcard matches are taken in ordinal name order here, not in the file system's
				// order as kernel32 returns them.
				Array.Sort(entries, StringComparer.Ordinal);
				path = entries[0];
			}
			if (!StandInPidl.Exists(path))
			{
				return Win32Const.INVALID_HANDLE_VALUE;
			}
			lpFindFileData = StandInPidl.FindData(path);
			return new IntPtr(1);
		}

		public static bool FindClose(IntPtr hFindFile)
		{
			// No search is closed here; the result only tells whether the handle is the invalid
			// one.
			return hFindFile != Win32Const.INVALID_HANDLE_VALUE;
		}

		static readonly List<string> clipboardFormats = new List<string>();

		public static uint RegisterClipboardFormat(string lpszFormat)
		{
			if (!clipboardFormats.Contains(lpszFormat))
			{
				clipboardFormats.Add(lpszFormat);
			}
			return (uint)(0xC000 + clipboardFormats.IndexOf(lpszFormat));
		}

		/// <summary>HGLOBAL blocks here are fixed memory, so locking gives the handle itself.</summary>
		public static IntPtr GlobalLock(IntPtr hMem)
		{
			return hMem;
		}

		public static bool GlobalUnlock(IntPtr hMem)
		{
			return true;
		}

		public static void ReleaseStgMedium(ref Win32Structs.STGMEDIUM pmedium)
		{
			// Only HGLOBAL media are freed here; streams, storages and pUnkForRelease are left
			// alone, unlike ole32.
			if (pmedium.tymed == Win32Flags.TYMED.TYMED_HGLOBAL && pmedium.hGlobal != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pmedium.hGlobal);
			}
			pmedium.hGlobal = IntPtr.Zero;
		}

		public static int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm)
		{
			// A zero hGlobal is kept as is rather than a new block being allocated as ole32 does,
			// and S_OK is returned every time.
			ppstm = new StandInStream(hGlobal, fDeleteOnRelease);
			return Win32Flags.S_OK;
		}
	}

	/// <summary>
	/// Closes a popup on Escape or on a mouse button pressed outside it, and swallows that
	/// message. Mono does this only in its own message loop, which Application.DoEvents skips;
	/// DoEvents still hands every message to the message filters. Like that loop it calls Mono's
	/// Dismiss, which also ends the menu's hold on the keyboard that Close leaves in place.
	/// </summary>
	class PopupCloser : IMessageFilter
	{
		const int WM_KEYDOWN = 0x100, WM_LBUTTONDOWN = 0x201, WM_RBUTTONDOWN = 0x204, WM_MBUTTONDOWN = 0x207;
		static readonly MethodInfo dismiss = typeof(ToolStripDropDown).GetMethod("Dismiss", BindingFlags.Instance | BindingFlags.NonPublic,
			null, new Type[] { typeof(ToolStripDropDownCloseReason) }, null);

		private readonly ToolStripDropDown popup;

		public PopupCloser(ToolStripDropDown popup)
		{
			this.popup = popup;
		}

		public bool PreFilterMessage(ref Message m)
		{
			bool escape = m.Msg == WM_KEYDOWN && (Keys)m.WParam.ToInt32() == Keys.Escape;
			bool outside = (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN || m.Msg == WM_MBUTTONDOWN) && m.HWnd != popup.Handle;
			if (escape || outside)
			{
				dismiss.Invoke(popup, new object[] { escape ? ToolStripDropDownCloseReason.Keyboard : ToolStripDropDownCloseReason.AppClicked });
			}
			return escape || outside;
		}
	}

	/// <summary>A stream over an HGLOBAL block; the library only holds it for the shell view.</summary>
	class StandInStream : IStream
	{
		public readonly IntPtr HGlobal;
		public readonly bool DeleteOnRelease;

		public StandInStream(IntPtr hGlobal, bool deleteOnRelease)
		{
			HGlobal = hGlobal;
			DeleteOnRelease = deleteOnRelease;
		}
	}
}
