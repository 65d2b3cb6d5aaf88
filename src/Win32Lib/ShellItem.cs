/*
 * Wraps one shell item, resolved lazily from a special-folder id, a pidl pair, a fully qualified
 * pidl or a path, and lists its children. Most properties call updateItems, which resolves pidlFq
 * first and then the parent folder, pidlLast, the attributes and the item's own folder interface;
 * results are cached in fields whose sentinel values (-1, 0, "", MinValue) mean "not yet fetched".
 * Children go out in one of three ways: as an array of ShellItem, as rows added straight to a
 * ListView, or as a cache of ShellItemInfo rows for a virtual ListView. LVNGetDispInfo serves that
 * cache, the comparers sort it and the LVN delete handlers free it. Static helpers fill and search
 * a TreeView whose nodes carry ShellItem tags, and Dispose frees the pidls and releases the COM
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Wraps one shell namespace item and resolves its pidls, folder interfaces, attributes, icons
	/// and file data lazily, on first use. The instance owns pidlFq and pidlLast and frees them in
	/// disposePidlCache. The constructor used is recorded in constructorPattern, which decides how the pidls
	/// are later resolved.
	/// </summary>
	public class ShellItem: IDisposable
	{
		#region フィールド
		/// <summary>
		/// Only DispAttributes asks for this mask; SetStateMaskToLVITEM later reads its LINK, SHARE
		/// and GHOSTED bits to set row overlays. Members of two flag enums are mixed by casting
		/// each to uint.
		/// </summary>
		private const uint DISP_ATTRIBUTES_MASK = (uint)Win32Flags.SFGAOF.SFGAO_CAPABILITYMASK | (uint)Win32Flags.SFGAOF.SFGAO_GHOSTED | (uint)Win32Flags.SFGAOF.SFGAO_LINK | (uint)Win32Flags.SFGAOF.SFGAO_SHARE | (uint)Win32Flags.SFGAO.SFGAO_BROWSABLE | (uint)Win32Flags.SFGAOF.SFGAO_FOLDER | (uint)Win32Flags.SFGAOF.SFGAO_FILESYSTEM;

		// dispose された
		private bool disposed = false;

		/// <summary>
		/// Each constructor sets 0 to 3 (CSIDL, parent plus child pidl, fully qualified pidl,
		/// path); __GetPidlFq and __GetShellFolderParent switch on it to decide what still has to
		/// be resolved.
		/// </summary>
		private int constructorPattern = -1;

		/// <summary>
		/// Read only in pattern 0, both to resolve pidlFq and to detect the desktop, whose parent
		/// folder is reused as its own folder.
		/// </summary>
		private Win32Flags.CSIDL iDir = Win32Flags.CSIDL.CSIDL_DESKTOP;

		/// <summary>
		/// Rebuilt by every __GetSubItemList call; null when this item is not an enumerable folder.
		/// </summary>
		private ArrayList subItemList = null;

		/// <summary>
		/// Rows for the virtual list view, in the same order as the list view's rows, so a row
		/// number indexes straight into it; null before the first fill and after the rows are
		/// freed.
		/// </summary>
		private ArrayList virtualItemList = null;

		/// <summary>
		/// Both pidls are freed by disposePidlCache, so a pidl handed to a constructor is kept
		/// without a copy and becomes owned by this item.
		/// </summary>
		private IntPtr pidlFq = IntPtr.Zero;
		private IntPtr pidlLast = IntPtr.Zero;

		/// <summary>
		/// Empty means "not resolved"; in pattern 3 it already holds the constructor's path.
		/// </summary>
		private string path = "";

		/// <summary>
		/// Display-name cache; an empty result is fetched again on the next read.
		/// </summary>
		private string fullName = "";

		private string typeName = "";

		/// <summary>
		/// Folder that contains this item, set by __GetShellFolderParent together with pidlLast;
		/// the two are used as a pair for names, attributes and find data.
		/// </summary>
		private IShellFolder iShellFolderParent = null;

		// 本フォルダ・アイテム
		private IShellFolder iShellFolder = null;

		/// <summary>
		/// Replaced on every read of IEIDL, which releases the previous enumerator first.
		/// </summary>
		private IEnumIDList iEnumIDList = null;

		/// <summary>
		/// 0 means "not fetched", so an item whose query returns no flags is queried again on each
		/// read of Attributes.
		/// </summary>
		private uint attributes;

		private uint dispAttributes;

		/// <summary>
		/// Three states: -1 not tried, 0 tried and failed, 1 loaded.
		/// </summary>
		private int hasFindData = -1;

		/// <summary>
		/// Icon index caches use -1 for "not fetched"; a failed lookup also returns -1, so it is
		/// retried on the next read.
		/// </summary>
		private int iSystemIconIndex = -1;

		private int iSelectIndex = -1;

		private int iOpenIconIndex = -1;

		private int iOverlayIconIndex = -1;

		/// <summary>
		/// __GetFindDataInfo sets this to 0 before its lookup, so after the first attempt FileSize
		/// never retries.
		/// </summary>
		private long fileSize = -1;

		/// <summary>
		/// The three times stay MinValue when the lookup fails, so each later read of their
		/// properties runs the lookup again.
		/// </summary>
		private DateTime creationTime = DateTime.MinValue;

		private DateTime lastAccessTime = DateTime.MinValue;

		private DateTime lastWriteTime = DateTime.MinValue;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// With no argument the item is the desktop.
		/// </summary>
		public ShellItem(): this(Win32Flags.CSIDL.CSIDL_DESKTOP)
		{
		}

		// パターン(1)
		public ShellItem(Win32Flags.CSIDL csidl)
		{
			// Only the id is stored; its pidl is resolved on first use through
			// GetFqPIDLofSpecialFolder.
			constructorPattern = 0;
			iDir = csidl;
		}

		// パターン(2)
		public ShellItem(IntPtr pidlParentFq, IntPtr pidl)
		{
			constructorPattern = 1;
			if(pidlParentFq == IntPtr.Zero || pidl == IntPtr.Zero)
				throw new Exception("パラメータが不正です。");
			// pidlLast keeps the caller's pointer itself while pidlFq is built by concatenation;
			// both are freed on dispose, so the caller must not free pidl afterwards.
			pidlLast = pidl;
			pidlFq = ItemIDListManager.Concatenate(pidlParentFq, pidl);
		}

		// パターン(3)
		public ShellItem(IntPtr pidlFq)
		{
			constructorPattern = 2;
			if(pidlFq == IntPtr.Zero)
				throw new Exception("パラメータが不正です。");
			// The pointer is taken over as is; callers such as __GetSubItemList and
			// GetVirtualListViewShellItem pass a pidl made for this item.
			this.pidlFq = pidlFq;
		}

		// パターン(4)
		public ShellItem(string fullPath)
		{
			constructorPattern = 3;
			// Only the empty string is refused here; the path is resolved to a pidl on first use.
			if(fullPath == "")
				throw new Exception("パラメータが不正です。");
			path = fullPath;
		}

		#endregion

		/// <summary>
		/// Returns at once once pidlFq is set. Patterns 1 and 2 set it in the constructor, so only
		/// patterns 0 and 3 resolve here; a failed resolution leaves zero and is retried on the
		/// next call.
		/// </summary>
		private void __GetPidlFq()
		{
			if(pidlFq != IntPtr.Zero)
				return;
			switch(constructorPattern)
			{
				// パターン(1)
				case 0:
					pidlFq = ItemIDListManager.GetFqPIDLofSpecialFolder((int)iDir);
					break;
				// パターン(4)
				case 3:
					pidlFq = ItemIDListManager.GetFqPIDL(path);
					break;
				// パターン(2)、パターン(3)
				case 1:
				case 2:
					break;
				default:
					pidlFq = IntPtr.Zero;
					break;
			}
		}

		private void __GetShellFolderParent()
		{
			// Skips only when both the parent folder and pidlLast are known; without a pidlFq
			// nothing can be resolved.
			if((iShellFolderParent != null) && (pidlLast != IntPtr.Zero))
				return;
			if(pidlFq == IntPtr.Zero)
				return;
			try
			{
				IntPtr pidlLast_ = IntPtr.Zero;
				// The folder and the item's last id are found from the full pidl. Pattern 1
				// ignores the out pidl because pidlLast came from its constructor.
				iShellFolderParent = ItemIDListManager.GetParentIShellFolder(pidlFq, out pidlLast_);
				switch(constructorPattern)
				{
					// パターン(1)、パターン(3)、パターン(4)
					case 0:
					case 2:
					case 3:
						{
							// A copy is stored because disposePidlCache frees pidlLast.
							if(pidlLast_ != IntPtr.Zero)
								pidlLast = ItemIDListManager.Copy(pidlLast_);
							break;
						}

					// パターン(2)
					case 1:
						break;
					default:
						pidlLast = IntPtr.Zero;
						break;
				}
			}
			catch
			{
				// Clearing both lets the next updateItems try again.
				iShellFolderParent = null;
				pidlLast = IntPtr.Zero;
			}
			if(iShellFolderParent != null && pidlLast != IntPtr.Zero)
			{
				try
				{
					// Attributes are fetched here so that the folder bit decides whether the item
					// gets its own folder interface; the cached value also serves the Attributes
					// property.
					attributes = GetAttributes();
					if((attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) != 0)
					{
						// For the desktop itself the parent folder object is reused, so
						// iShellFolder and iShellFolderParent then refer to the same object.
						if((constructorPattern == 0) && (iDir == Win32Flags.CSIDL.CSIDL_DESKTOP))
							iShellFolder = iShellFolderParent;
						else
							iShellFolder = ItemIDListManager.GetIShlFldr(iShellFolderParent, pidlLast);
					}
					else
						iShellFolder = null;
				}
				catch
				{
					iShellFolder = null;
				}
			}
			else
				iShellFolder = null;
		}

		/// <summary>
		/// The order matters: __GetShellFolderParent does nothing while pidlFq is still zero.
		/// </summary>
		private void updateItems()
		{
			__GetPidlFq();
			__GetShellFolderParent();
		}

		/// <summary>
		/// The caller's flag picks the icon variant; for example OpenIconIndex passes
		/// SHGFI_OPENICON, which becomes OPENICON | SYSICONINDEX | PIDL, so SHGetFileInfo reads the
		/// first argument as a pidl and fills iIcon. It returns -1 when there is no pidl or on any
		/// exception.
		/// </summary>
		private int __GetIconIndex(Win32Flags.SHGFI uFlags)
		{
			try
			{
				updateItems();
				if(pidlFq != IntPtr.Zero)
				{
					uFlags = uFlags | Win32Flags.SHGFI.SHGFI_SYSICONINDEX | Win32Flags.SHGFI.SHGFI_PIDL;
					Win32Structs.SHFILEINFO shfi = new Win32Structs.SHFILEINFO();
					uint cbFileInfo =(uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO));
					ShellApi.SHGetFileInfo(pidlFq, 0, ref shfi, cbFileInfo, uFlags);
					return shfi.iIcon;
				}
				else
					return -1;
			}
			catch
			{
				return -1;
			}
		}

		private bool __GetFindDataInfo()
		{
			try
			{
				updateItems();
				// Everything is reset before the lookup and hasFindData becomes 0, so any later
				// failure leaves "tried, failed" with size 0 and MinValue times.
				creationTime = DateTime.MinValue;
				lastAccessTime = DateTime.MinValue;
				lastWriteTime = DateTime.MinValue;
				fileSize = 0;
				hasFindData = 0;
				if((iShellFolderParent == null) || (pidlLast == IntPtr.Zero))
					return false;
				Win32Structs.WIN32_FIND_DATA wfd = new Win32Structs.WIN32_FIND_DATA();
				// The find data is read through the parent folder with the item's relative pidl.
				if(! (ItemIDListManager.GetFindData(iShellFolderParent, pidlLast, out wfd)))
					return false;
				creationTime = SHFOP.FileTimeToDateTime(wfd.ftCreationTime);
				lastAccessTime = SHFOP.FileTimeToDateTime(wfd.ftLastAccessTime);
				// Size and last write time come from one helper; success alone sets hasFindData to
				// 1.
				SHFOP.GetFileSizeAndLastWriteDateTime(wfd, out fileSize, out lastWriteTime);

				hasFindData = 1;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the sum of the children's FileSize. Reading IsFolder first goes through
		/// Attributes, which runs updateItems, and updateItems is what sets iShellFolder, tested
		/// next.
		/// </summary>
		private long __GetSubItemList(Win32Flags.SHCONTF grfFlags)
		{
			if(IsFolder && (iShellFolder != null))
			{
				subItemList = new ArrayList();
				IEnumIDList ieidl = ItemIDListManager.GetIEIDL(iShellFolder, (ushort)grfFlags);
				IntPtr[] itemIdSeg = new IntPtr [1];
				uint pceltFetchedId = 0;
				long fileSizeSum = 0;
				// Enumeration stops on any result other than S_OK.
				while(ieidl.Next(1, out itemIdSeg[0], ref pceltFetchedId) == Win32Flags.S_OK)
				{
					try
					{
						// The local pidlFq is the child's full pidl; this.pidlFq is the parent's.
						IntPtr pidlFq = ItemIDListManager.Concatenate(this.pidlFq, itemIdSeg[0]);
						try
						{
							// The child owns the concatenated pidl from here on; reading FileSize
							// makes each child fetch its find data.
							ShellItem si = new ShellItem(pidlFq);
							fileSizeSum += si.FileSize;
							subItemList.Add(si);
						}
						catch
						{
							// The concatenated pidl is freed here only when the child could not be
							// built or added.
							if(pidlFq != IntPtr.Zero)
							{
								ItemIDListManager.FreePIDL(pidlFq);
								pidlFq = IntPtr.Zero;
							}
						}
					}
					finally
					{
						// The enumerator's relative pidl is freed for every entry, because each
						// child holds only its concatenated copy.
						if(itemIdSeg[0] != IntPtr.Zero)
						{
							ItemIDListManager.FreePIDL(itemIdSeg[0]);
							itemIdSeg[0] = IntPtr.Zero;
						}
					}
				}
				ShellFunctions.ReleaseComObject(ieidl);
				return fileSizeSum;
			}
			else
			{
				subItemList = null;
				return 0;
			}
		}

		/// <summary>
		/// Needs iEnumIDList set by IEIDL, as FillListView does before calling it. Columns 0 to 3
		/// are name, size, type and date, matching ListView_SetColumn. The result sums FileSize
		/// over non-folder file-system rows.
		/// </summary>
		private long __FillListViewSub(ListView listView, string dateFormat, string timeFormat)
		{
			long fileSizeSum = 0;
			listView.BeginUpdate();
			try
			{
				string[] colItems = new string[4];
				IntPtr[] itemIdSeg = new IntPtr [1];
				uint pceltFetchedId = 0;
				// colItems is reused for every row, and each slot is overwritten on every pass.
				while(iEnumIDList.Next(1, out itemIdSeg[0], ref pceltFetchedId) == Win32Flags.S_OK)
				{
					IntPtr pidl = ItemIDListManager.Concatenate(pidlFq, itemIdSeg[0]);
					try
					{
						// pidl を必要時まで解放しない。
						ShellItem si = new ShellItem(pidl);
						colItems[0] = si.DisplayName;
						colItems[2] = si.TypeName;
						// Size text is shown only for file-system items that are not folders; only
						// those sizes are added to the total.
						if(! si.IsFolder && si.IsFileSystem)
						{
							fileSizeSum += si.FileSize;
							colItems[1] = SHFOP.formatKBSize(si.FileSize);
						}
						else
							colItems[1] = "";
						// The date needs find data; with dateFormat "D" and timeFormat "T" the
						// text is the long date, a space and the long time.
						if(si.IsFileSystem && si.HasFindData)
							colItems[3] = si.LastWriteTime.ToString(dateFormat) + " " + si.LastWriteTime.ToString(timeFormat);
						else
							colItems[3] = "";
						ListViewItem item = new ListViewItem(colItems);
						item.ImageIndex = si.SystemIconIndex;
						listView.Items.Add(item);
						// The row is read back as an LVITEM so overlay and cut state can be set on
						// it through the native list view.
						Win32Structs.LVITEM lvI = new Win32Structs.LVITEM();
						lvI.iItem = item.Index;
						// When the read-back fails, the row stays without overlay state.
						if(!Win32Macro.ListView_GetItem(listView.Handle, ref lvI))
						{
							si.Dispose();
							continue;
						}
						SetStateMaskToLVITEM(si.DispAttributes, ref lvI);
						Win32Macro.ListView_SetItem(listView.Handle, ref lvI);
						// The row keeps only its texts, so the item and its pidl go now.
						si.Dispose();
					}
					catch(Exception e)
					{
						// Win32Lib.ShellItem オブジェクトの生成に失敗したら pidl を解放
						if(pidl != IntPtr.Zero)
						{
							// Frees the concatenated pidl before the exception goes to the outer
							// handler.
							ItemIDListManager.FreePIDL(pidl);
							pidl = IntPtr.Zero;
						}
						throw e;
					}
					finally
					{
						if(itemIdSeg[0] != IntPtr.Zero)
						{
							ItemIDListManager.FreePIDL(itemIdSeg[0]);
							itemIdSeg[0] = IntPtr.Zero;
						}
					}
				}
				return fileSizeSum;
			}
			catch(Exception e)
			{
				// Any failure shows a message box and returns 0; rows added before the failure
				// stay in the list.
				MessageBox.Show(e.Message, "例外発生", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return 0;
			}
			finally
			{
				listView.EndUpdate();
			}
		}

		private void __DisposeVirtualItemList()
		{
			if(virtualItemList != null)
			{
				// Walks backwards so RemoveAt never shifts an index that is still to be visited.
				for(int i = virtualItemList.Count - 1; i >= 0; i--)
				{
					if(virtualItemList[i] != null)
					{
						ShellItemInfo si = (ShellItemInfo) virtualItemList[i];
						// pidlChild を解放する
						ItemIDListManager.FreePIDL(si.RelativePidl);
						// pidlFq を解放する
						ItemIDListManager.FreePIDL(si.AbsolutePidl);
					}
					virtualItemList.RemoveAt(i);
				}
				// The list is set to null so FillVirtualListView and SortVirtualListViewItem see
				// that there are no rows.
				virtualItemList.Clear();
				virtualItemList = null;
			}
		}

		/// <summary>
		/// The old rows' pidls are freed before a new empty list replaces them.
		/// </summary>
		private void __NewVirtualItemList()
		{
			__DisposeVirtualItemList();
			virtualItemList = new ArrayList();
		}

		/// <summary>
		/// Each entry takes ownership of the enumerator's pidl as RelativePidl. The pidl is freed
		/// here only when building the entry fails. Index records the entry's position at the time
		/// it was added.
		/// </summary>
		private void __AddVirtualItems(IEnumIDList ieidl)
		{
			// IEnumIDList.Next を使って、pidl を取り出す。
			IntPtr[] itemIdSeg = new IntPtr [1];
			uint pceltFetchedId = 0;
			while(ieidl.Next(1, out itemIdSeg[0], ref pceltFetchedId) == Win32Flags.S_OK)
			{
				try
				{
					ShellItemInfo si = new ShellItemInfo();
					// Every row shares this folder interface; the comparers and size lookups use
					// it with RelativePidl. AbsolutePidl is left unset and is built on first need.
					si.ShellFolder = iShellFolder;
					si.RelativePidl = itemIdSeg[0];
					si.Index = virtualItemList.Count;
					// Name and attributes are fetched now, because the comparers and the icon
					// overlay need them before any row is shown.
					si.DisplayName = ItemIDListManager.GetName(iShellFolder, itemIdSeg[0], 0);
					si.Attributes = ItemIDListManager.GetAttributes(iShellFolder, itemIdSeg);
					virtualItemList.Add(si);
				}
				catch
				{
					if(itemIdSeg[0] != IntPtr.Zero)
					{
						ItemIDListManager.FreePIDL(itemIdSeg[0]);
						itemIdSeg[0] = IntPtr.Zero;
					}
				}
			}
		}

		/// <summary>
		/// The default enumerates folders, non-folders and hidden items.
		/// </summary>
		private void __GetVirtualItemList()
		{
			Win32Flags.SHCONTF grfFlags = Win32Flags.SHCONTF.SHCONTF_FOLDERS | Win32Flags.SHCONTF.SHCONTF_NONFOLDERS | Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN;
			__GetVirtualItemList((ushort)grfFlags);
		}

		private void __GetVirtualItemList(ushort grfFlags)
		{
			// Only a folder with a folder interface gets rows; otherwise the list is null and
			// FillVirtualListView sets no count.
			if(IsFolder && (iShellFolder != null))
			{
				__NewVirtualItemList();
				try
				{
					IEnumIDList ieidl = ItemIDListManager.GetIEIDL(iShellFolder, grfFlags);
					try
					{
						__AddVirtualItems(ieidl);
					}
					finally
					{
						// The enumerator is released even when adding rows throws.
						if(ieidl != null)
							ShellFunctions.ReleaseComObject(ieidl);
					}
				}
				catch(Exception e)
				{
					throw e;
				}
			}
			else
				virtualItemList = null;
		}

		/// <summary>
		/// Fills the row's size text and date text. On failure, Size becomes 0 and ModifiedTime becomes tick 1 instead of -1 and
		/// MinValue. This stops LVNGetDispInfo from looking them up again for that row.
		/// </summary>
		private void __UpdateFileSizeAndLastWriteDateTime(ShellItemInfo subItem, string dateFormat, string timeFormat)
		{
			// On success both fields are filled and turned into text; for example ModifiedTime
			// formatted with "D" and "T" gives a long date, a space and a long time.
			if(ItemIDListManager.GetFileSizeAndLastWriteDateTime(iShellFolder, subItem.RelativePidl, out subItem.ModifiedTime, out subItem.Size))
			{
				subItem.SizeText = SHFOP.formatKBSize(subItem.Size);
				subItem.ModifiedTimeText = subItem.ModifiedTime.ToString(dateFormat) + " " + subItem.ModifiedTime.ToString(timeFormat);
			}
			else
			{
				subItem.Size = 0;
				subItem.SizeText = "";
				subItem.ModifiedTime = new DateTime(1);
				subItem.ModifiedTimeText = "";
			}
		}

		#region メソッド
		/// <summary>
		/// size is the sum of the children's FileSize; a non-folder throws instead of returning an
		/// empty array.
		/// </summary>
		public ShellItem[] GetSubItems(Win32Flags.SHCONTF grfFlags, out long size)
		{
			size = __GetSubItemList(grfFlags);
			if(subItemList != null)
			{
				return (ShellItem[]) subItemList.ToArray(typeof(ShellItem));
			}
			else
				throw new Exception("SubItems を取得できません。");
		}

		public long FillListView(ListView listView)
		{
			if(listView == null)
				throw new Exception("listView を指定して下さい。");
			// Reading IEIDL creates a fresh enumerator for __FillListViewSub; null means the item
			// is not a folder or the enumeration failed, and then 0 rows are added.
			if(IEIDL == null)
				return 0;
			// "D" and "T" are the long date and long time standard formats.
			return __FillListViewSub(listView, "D", "T");
		}

		/// <summary>
		/// dateFormat and timeFormat are passed to DateTime.ToString for the date column.
		/// </summary>
		public long FillListView(ListView listView, string dateFormat, string timeFormat)
		{
			if(listView == null)
				throw new Exception("listView を指定して下さい。");
			if(IEIDL == null)
				return 0;
			return __FillListViewSub(listView, dateFormat, timeFormat);
		}

		/// <summary>
		/// Virtual mode sets only the row count. The text and images for each row come later
		/// through LVNGetDispInfo, indexed into virtualItemList. A count of 0 is never sent.
		/// </summary>
		public void FillVirtualListView(ListView listView, Win32Flags.SHCONTF grfFlags)
		{
			if(listView == null)
				throw new Exception("listView を指定して下さい。");
			// The previous rows are freed and the cache is rebuilt with the caller's enumeration
			// flags.
			__GetVirtualItemList((ushort)grfFlags);
			if(virtualItemList != null)
			{
				// SubItem アイテムファイル配列格納の項目数を得る
				int val = virtualItemList.Count;
				// BeginUpdate-EndUpdate
				if(val != 0)
				{
					// ListView_SetItemCount
					listView.BeginUpdate();
					try
					{
						Win32Macro.ListView_SetItemCount(listView.Handle, val);
					}
					finally
					{
						listView.EndUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Same as the overload above, with folders, non-folders and hidden items enumerated.
		/// </summary>
		public void FillVirtualListView(ListView listView)
		{
			if(listView == null)
				throw new Exception("listView を指定して下さい。");
			__GetVirtualItemList();
			if(virtualItemList != null)
			{
				// SubItem アイテムファイル配列格納の項目数を得る
				int val = virtualItemList.Count;
				// BeginUpdate-EndUpdate
				if(val != 0)
				{
					// ListView_SetItemCount
					listView.BeginUpdate();
					try
					{
						Win32Macro.ListView_SetItemCount(listView.Handle, val);
					}
					finally
					{
						listView.EndUpdate();
					}
				}
			}
		}

		public void SortVirtualListViewItem(ListView listView, ShellItemSortType sortType, SortOrder sortOrder)
		{
			// Fewer than two rows need no sorting.
			if(virtualItemList == null || virtualItemList.Count < 2)
				return;
			listView.BeginUpdate();
			try
			{
				IShellFolder iDesktopSH = ShellFunctions.GetDesktopFolder();
				IComparer icp;
				try
				{
					// The desktop gets its own comparer. The test compares this item's folder
					// wrapper with a fresh desktop folder wrapper by reference.
					if(ISHF == iDesktopSH)
						icp = new DesktopShellItemInfoComparer(PIDLFQ, sortType, sortOrder);
					else
						icp = new ShellItemInfoComparer(PIDLFQ, sortType, sortOrder);
				}
				finally
				{
					ShellFunctions.ReleaseComObject(iDesktopSH);
				}
				// Sorting reorders virtualItemList itself; Invalidate makes the list view ask
				// LVNGetDispInfo again, so each row number now maps to the sorted entry.
				virtualItemList.Sort(icp);
				listView.Invalidate();
			}
			finally
			{
				listView.EndUpdate();
			}
		}

		/// <summary>
		/// Handles a virtual list view request for display data. It fills image, state and text for
		/// row iItem from virtualItemList. Errors are swallowed, and the struct is always written
		/// back to LParam.
		/// </summary>
		public void LVNGetDispInfo(ref Message msg, string dateFormat, string timeFormat)
		{
			Win32Structs.LV_DISPINFO lvDispInfo =(Win32Structs.LV_DISPINFO) msg.GetLParam(typeof(Win32Structs.LV_DISPINFO));
			try
			{
				// The row number indexes virtualItemList directly; a number out of range throws
				// and is swallowed by the empty catch.
				int item = lvDispInfo.item.iItem;
				ShellItemInfo subItem =(ShellItemInfo) virtualItemList[item];
				// The absolute pidl is built on the first request and kept in the row until the
				// row is freed.
				if(subItem.AbsolutePidl == IntPtr.Zero)
					subItem.AbsolutePidl = ItemIDListManager.Concatenate(pidlFq, subItem.RelativePidl);
				// サブ アイテムのアイコンのインデックスをいつも取得してしまう
				if(((lvDispInfo.item.mask & Win32Flags.LVIF.LVIF_IMAGE) != 0) && (lvDispInfo.item.iSubItem == 0))
				{
					// The type name comes with the icon index. HasTypeName records that, for
					// column 2 and CompareType.
					subItem.IconIndex = ItemIDListManager.GetIconIndex(subItem.AbsolutePidl, out subItem.TypeName);
					lvDispInfo.item.iImage = subItem.IconIndex;
					// タイプ名取得済の設定
					subItem.HasTypeName = true;
					// これはなにか無意味な気がする
					lvDispInfo.item.state = 0;
					// これはなにか無意味な気がする
					lvDispInfo.item.stateMask = 0;
					SetStateMaskToLVITEM(subItem.Attributes, ref lvDispInfo.item);
				}
				// 名ポインタのバッファに格納
				if((lvDispInfo.item.mask & Win32Flags.LVIF.LVIF_TEXT) == 0)
					return;
				// The switch follows the four columns of ListView_SetColumn.
				string val = "";
				switch(lvDispInfo.item.iSubItem)
				{
					case 0:
						val = subItem.DisplayName;
						break;
					case 1:
						if((subItem.Attributes & (uint)Win32Flags.SFGAO.SFGAO_FILESYSTEM) != 0)
						{
							// The size is shown only for file-system items that are not folders,
							// or that are streams.
							if(((subItem.Attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) == 0) || ((subItem.Attributes & (uint)Win32Flags.SFGAOF.SFGAO_STREAM) != 0))
							{
								// サイズを得る
								if(subItem.Size == -1)
									__UpdateFileSizeAndLastWriteDateTime(subItem, dateFormat, timeFormat);
								// Example: a folder that is not a stream leaves val empty, so
								// column 1 shows nothing for it.
								val = subItem.SizeText;
							}
						}
						break;
					case 2:
						if(! subItem.HasTypeName)
						{
							subItem.IconIndex = ItemIDListManager.GetIconIndex(subItem.AbsolutePidl, out subItem.TypeName);
							subItem.HasTypeName = true;
						}
						val = subItem.TypeName;
						break;
					case 3:
						// MinValue means "never looked up"; a failed lookup stores tick 1, so this
						// test does not repeat it.
						if((subItem.ModifiedTime == DateTime.MinValue) && ((subItem.Attributes & (uint)Win32Flags.SFGAO.SFGAO_FILESYSTEM) != 0))
							__UpdateFileSizeAndLastWriteDateTime(subItem, dateFormat, timeFormat);
						val = subItem.ModifiedTimeText;
						break;
				}
				// An empty value skips the copy and leaves the list view's buffer as it was.
				if(val != "")
				{
					// The text is copied with a trailing zero into the buffer at pszText.
					char[] wstr = new char [val.Length + 1];
					val.CopyTo(0, wstr, 0, val.Length);
					wstr[wstr.Length - 1] = '\0';
					Marshal.Copy(wstr, 0, lvDispInfo.item.pszText, wstr.Length);
					lvDispInfo.item.cchTextMax = Win32Flags.MAX_PATH;
				}
			}
			catch
			{
			}
			finally
			{
				// Runs even after the early return for requests without text, so the image and
				// state changes still reach the list view.
				Marshal.StructureToPtr(lvDispInfo, msg.LParam, false);
				msg.Result = new IntPtr(0);
			}
		}

		public void LVNGetDispInfo(ref Message msg)
		{
			// Uses the long date and long time formats.
			LVNGetDispInfo(ref msg, "D", "T");
		}

		/// <summary>
		/// Frees both pidls of the deleted row and removes it from the cache, so the rows after it
		/// move up one as the list view's do. Out-of-range or already-null rows are ignored.
		/// </summary>
		public void LVNDeleteItem(ref Message msg)
		{
			Win32Structs.NMLISTVIEW nmListView =(Win32Structs.NMLISTVIEW) msg.GetLParam(typeof(Win32Structs.NMLISTVIEW));
			int item = nmListView.iItem;
			if((virtualItemList == null) || (virtualItemList.Count <= item) || (virtualItemList[item] == null))
				return;
			ShellItemInfo subItem =(ShellItemInfo) virtualItemList[item];
			// AbsolutePidl may still be zero if the row was never shown or sorted by a key other
			// than name.
			ItemIDListManager.FreePIDL(subItem.AbsolutePidl);
			ItemIDListManager.FreePIDL(subItem.RelativePidl);
			virtualItemList[item] = null;
			virtualItemList.RemoveAt(item);
		}

		public void LVNDeleteAllItems(ref Message msg)
		{
			// The message is not read; every row's pidls are freed and the cache becomes null.
			__DisposeVirtualItemList();
		}

		/// <summary>
		/// Returns null when there are no rows or itemIndex is out of range.
		/// </summary>
		public ShellItem GetVirtualListViewShellItem(int itemIndex)
		{
			if(virtualItemList == null)
				return null;
			if((itemIndex < 0) || (itemIndex >= virtualItemList.Count))
				return null;
			ShellItemInfo si =(ShellItemInfo) virtualItemList[itemIndex];
			if(si.AbsolutePidl == IntPtr.Zero)
				si.AbsolutePidl = ItemIDListManager.Concatenate(pidlFq, si.RelativePidl);
			// The new item gets a copy, so its Dispose frees the copy and the row keeps its own
			// absolute pidl.
			IntPtr pidlCopy = ItemIDListManager.Copy(si.AbsolutePidl);
			return new ShellItem(pidlCopy);
		}

		/// <summary>
		/// Does nothing for non-folders. The root node's Tag is this item, and FillTreeNode reads
		/// it to enumerate the children, hidden ones included.
		/// </summary>
		public void FillTreeView(TreeView treeView)
		{
			if(! IsFolder)
				return;
			treeView.BeginUpdate();
			try
			{
				// The tree gets the system small icon list, so the icon indexes below point into
				// it.
				TreeView_SysSetImageList(treeView);
				TreeNode ti = new TreeNode();
				ti.Text = DisplayName;
				ti.Tag = this;
				ti.ImageIndex = SystemIconIndex;
				ti.SelectedImageIndex = OpenIconIndex;
				ti.StateImageIndex = OverlayIconIndex;
				treeView.Nodes.Add(ti);
				FillTreeNode(ti);
			}
			finally
			{
				treeView.EndUpdate();
			}

		}
		#endregion

		#region プロパティ
		/// <summary>
		/// Each read runs updateItems, so the parent folder is resolved on first use.
		/// </summary>
		public IShellFolder ISHFParent
		{
			get
			{
				updateItems();
				return iShellFolderParent;
			}
		}

		/// <summary>
		/// When iShellFolder is still null after updateItems, for example for a non-folder, one
		/// more attempt is made through the parent; a failure gives null, and the next read tries
		/// again.
		/// </summary>
		public IShellFolder ISHF
		{
			get
			{
				if(iShellFolder == null)
				{
					updateItems();
					try
					{
						iShellFolder = ItemIDListManager.GetIShlFldr(iShellFolderParent, pidlLast);
					}
					catch
					{
						iShellFolder = null;
					}
				}
				return iShellFolder;
			}
		}

		/// <summary>
		/// Each read of a folder releases the previous enumerator and returns a new one from the
		/// start. For a non-folder the field is returned unchanged.
		/// </summary>
		public IEnumIDList IEIDL
		{
			get
			{
				if(IsFolder)
				{
					try
					{
						if(iEnumIDList != null)
						{
							ShellFunctions.ReleaseComObject(iEnumIDList);
							iEnumIDList = null;
						}
						Win32Flags.SHCONTF grfFlags = Win32Flags.SHCONTF.SHCONTF_FOLDERS | Win32Flags.SHCONTF.SHCONTF_NONFOLDERS | Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN;
						iEnumIDList = ItemIDListManager.GetIEIDL(iShellFolder, (ushort)grfFlags);
					}
					catch
					{
						iEnumIDList = null;
					}
				}
				return iEnumIDList;
			}
		}

		/// <summary>
		/// The pointer stays owned by this item and is freed on Dispose.
		/// </summary>
		public IntPtr PIDLFQ
		{
			get
			{
				updateItems();
				return pidlFq;
			}
		}

		/// <summary>
		/// Same ownership as PIDLFQ: freed by this item on Dispose.
		/// </summary>
		public IntPtr PIDL
		{
			get
			{
				updateItems();
				return pidlLast;
			}
		}

		/// <summary>
		/// In pattern 3 the constructor's path is returned without lookup; otherwise the path comes
		/// from pidlFq, and a failure stays empty so the lookup runs again on the next read.
		/// </summary>
		public string Path
		{
			get
			{
				if(path == "")
				{
					updateItems();
					try
					{
						path = ItemIDListManager.GetPath(pidlFq);
					}
					catch
					{
						path = "";
					}
				}
				return path;
			}
		}

		/// <summary>
		/// The name comes from the parent folder with flag 0; an empty result is fetched again on
		/// each read.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if(fullName == "")
				{
					updateItems();
					try
					{
						fullName = ItemIDListManager.GetName(iShellFolderParent, pidlLast, 0);
					}
					catch
					{
						fullName = "";
					}
				}
				return fullName;
			}
		}

		public string TypeName
		{
			get
			{
				if(typeName == "")
				{
					try
					{
						updateItems();
						if(pidlFq != IntPtr.Zero)
						{
							// SHGFI_PIDL makes SHGetFileInfo read pidlFq as a pidl; only the type
							// name is requested.
							Win32Flags.SHGFI uFlags = Win32Flags.SHGFI.SHGFI_TYPENAME | Win32Flags.SHGFI.SHGFI_PIDL;
							Win32Structs.SHFILEINFO shfi = new Win32Structs.SHFILEINFO();
							uint cbFileInfo =(uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO));
							ShellApi.SHGetFileInfo(pidlFq, 0, ref shfi, cbFileInfo, uFlags);
							typeName = shfi.szTypeName;
						}
					}
					catch
					{
						typeName = "";
					}
				}
				return typeName;
			}
		}

		/// <summary>
		/// Queries shell attributes through the parent folder. Returns 0 when there is no parent or
		/// on any error. A removable or optical drive root is asked for a fixed flag set. Every other
		/// item is asked for every flag defined in SFGAO.
		/// </summary>
		private uint GetAttributes()
		{
			// Without a parent folder and relative pidl there is nothing to query.
			if((iShellFolderParent == null) || (pidlLast == IntPtr.Zero))
				return 0;
			try
			{
				string path;
				DriveInfo drive;
				try
				{
					// A path or drive that cannot be read leaves drive null, which selects the
					// full flag set below.
					path = ItemIDListManager.GetPath(pidlFq);
					drive = new DriveInfo(path);
				}
				catch(Exception)
				{
					path = "";
					drive = null;
				}
				// Example: "E:\\" on a removable drive gets the fixed set, but "E:\\Docs" on the
				// same drive ends without ":\\" and gets every flag.
				Win32Flags.SFGAO value = Win32Flags.SFGAO.None;
				// CDROM か リムーバブル ドライブか
				if(drive != null && (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom) && path.EndsWith(":\\"))
				{
					// CDROM だと、SFGAO_FINDDATA が FALSE になるので、これを含めるとポカになる
					value = Win32Flags.SFGAO.SFGAO_GHOSTED | Win32Flags.SFGAO.SFGAO_LINK | Win32Flags.SFGAO.SFGAO_FILESYSANCESTOR | Win32Flags.SFGAO.SFGAO_FOLDER | Win32Flags.SFGAO.SFGAO_FILESYSTEM | Win32Flags.SFGAO.SFGAO_HASSUBFOLDER | Win32Flags.SFGAO.SFGAO_REMOVABLE;
				}
				else
				{
					// 可能なかぎり属性を取得する
					foreach(Win32Flags.SFGAO i in System.Enum.GetValues(typeof(Win32Flags.SFGAO)))
					{
						// Every value of the enum is ORed in, so flags added to SFGAO later are
						// requested too.
						value = value | i;
					}
				}
				return ItemIDListManager.GetAttributes(iShellFolderParent, new IntPtr [] {pidlLast}, (uint)value);
			}
			catch
			{
				return 0;
			}
		}

		public uint Attributes
		{
			get
			{
				// updateItems can fill attributes itself through __GetShellFolderParent; it is
				// queried here when the value is still 0.
				if(attributes == 0)
				{
					updateItems();
					attributes = GetAttributes();
				}
				return attributes;
			}
		}

		public uint DispAttributes
		{
			get
			{
				if(dispAttributes == 0)
				{
					updateItems();
					if((iShellFolderParent != null) && (pidlLast != IntPtr.Zero))
					{
						// The query is limited to DISP_ATTRIBUTES_MASK; __FillListViewSub reads
						// the result to set overlays.
						dispAttributes = ItemIDListManager.GetAttributes(iShellFolderParent, new IntPtr [] {pidlLast}, DISP_ATTRIBUTES_MASK);
					}
					else
						dispAttributes = 0;
				}
				return dispAttributes;
			}
		}

		/// <summary>
		/// This and the flag properties below test one bit of Attributes, so the first read of any
		/// of them may resolve the whole item.
		/// </summary>
		public bool HasPropSheet
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_HASPROPSHEET) != 0;
			}
		}

		public bool HasSubFolder
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_HASSUBFOLDER) != 0;
			}
		}

		public bool HasFindData
		{
			get
			{
				// Only one lookup is made, since __GetFindDataInfo leaves 0 or 1.
				if(hasFindData == - 1)
					__GetFindDataInfo();
				return hasFindData == 1;
			}
		}

		public bool IsBrowsable
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_BROWSABLE) != 0;
			}
		}

		public bool IsCompressed
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_COMPRESSED) != 0;
			}
		}

		public bool IsDrive
		{
			get
			{
				// "C:\\" has length 3 and ends with ":\\", so it is a drive; "C:\\Temp" and an
				// empty path are not.
				return Path.Length == 3 && Path.EndsWith(":\\");
			}
		}

		public bool IsFileSystem
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_FILESYSTEM) != 0;
			}
		}

		public bool IsFolder
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) != 0;
			}
		}

		public bool IsHidden
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_HIDDEN) != 0;
			}
		}

		public bool IsLink
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_LINK) != 0;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_READONLY) != 0;
			}
		}

		public bool IsRemovable
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_REMOVABLE) != 0;
			}
		}

		public bool IsShared
		{
			get
			{
				return(Attributes & (uint)Win32Flags.SFGAO.SFGAO_SHARE) != 0;
			}
		}

		public int SystemIconIndex
		{
			get
			{
				// A failed lookup returns -1 and keeps the cache in its "not fetched" state, so
				// the next read tries again.
				if(iSystemIconIndex == - 1)
					iSystemIconIndex = __GetIconIndex(Win32Flags.SHGFI.SHGFI_SYSICONINDEX);
				return iSystemIconIndex;
			}
		}

		public int SelectedIndex
		{
			get
			{
				if(iSelectIndex == - 1)
					iSelectIndex = __GetIconIndex(Win32Flags.SHGFI.SHGFI_SELECTED);
				return iSelectIndex;
			}
		}

		public int OpenIconIndex
		{
			get
			{
				if(iOpenIconIndex == - 1)
					iOpenIconIndex = __GetIconIndex(Win32Flags.SHGFI.SHGFI_OPENICON);
				return iOpenIconIndex;
			}
		}

		public int OverlayIconIndex
		{
			get
			{
				if(iOverlayIconIndex == - 1)
				{
					updateItems();
					// Stays -1 when the parent folder or relative pidl is missing.
					if((iShellFolderParent != null) && (pidlLast != IntPtr.Zero))
						iOverlayIconIndex = ItemIDListManager.GetOverlayIconIdex(iShellFolderParent, pidlLast);
				}
				return iOverlayIconIndex;
			}
		}

		public long FileSize
		{
			get
			{
				// After one attempt fileSize is never -1, so a failed lookup reads as 0 from then
				// on.
				if(fileSize == -1)
					__GetFindDataInfo();
				return fileSize;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				// A failed lookup leaves MinValue, so each read repeats the lookup; a success also
				// refreshes the size and the other times.
				if(creationTime == DateTime.MinValue)
					__GetFindDataInfo();
				return creationTime;
			}
		}

		public DateTime LastAccessTime
		{
			get
			{
				if(lastAccessTime == DateTime.MinValue)
					__GetFindDataInfo();
				return lastAccessTime;
			}
		}

		public DateTime LastWriteTime
		{
			get
			{
				if(lastWriteTime == DateTime.MinValue)
					__GetFindDataInfo();
				return lastWriteTime;
			}
		}
		#endregion

		#region デストラクタ
		private void disposePidlCache()
		{
			// The flag makes a second call a no-op, so Dispose followed by the finalizer cleans up
			// once.
			if(! disposed)
			{
				// The virtual rows are freed first, then the enumerator, both pidls and both
				// folder interfaces.
				__DisposeVirtualItemList();
				if(iEnumIDList != null)
					ShellFunctions.ReleaseComObject(iEnumIDList);
				if(pidlLast != IntPtr.Zero)
				{
					ItemIDListManager.FreePIDL(pidlLast);
					pidlLast = IntPtr.Zero;
				}
				if(pidlFq != IntPtr.Zero)
				{
					ItemIDListManager.FreePIDL(pidlFq);
					pidlFq = IntPtr.Zero;
				}
				if(iShellFolder != null)
					ShellFunctions.ReleaseComObject(iShellFolder);
				if(iShellFolderParent != null)
					ShellFunctions.ReleaseComObject(iShellFolderParent);
				disposed = true;
			}
		}
		/// <summary>
		/// Runs the same cleanup when Dispose was never called.
		/// </summary>
		~ShellItem()
		{
			// 最終的なクリーンアップを確実に行うために
			disposePidlCache();
		}

		public void Dispose()
		{
			disposePidlCache();
		}
		#endregion

		#region スタティック
		#region スタティック プライベート プロパティ
		/// <summary>
		/// Computed once, when the type is initialized; FillTreeNode compares a parent's
		/// DisplayName with it to mark every child of that folder as expandable.
		/// </summary>
		private static string drivesDisplayName = ItemIDListManager.GetSpecialFolderDisplayName(Win32Flags.CSIDL.CSIDL_DRIVES);
		#endregion

		#region スタティック プライベート クラス
		/// <summary>
		/// Sorts rows of an ordinary folder. NAME uses the folder's own pidl order. SIZE compares
		/// sizes, TYPE and DATETIME put folders first and then compare type names or write times,
		/// and any tie falls back to pidl order. order is 1, -1 or 0; with 0 every comparison
		/// returns 0.
		/// </summary>
		private class ShellItemInfoComparer: IComparer
		{
			private int order = 1;

			private IntPtr pidl = new IntPtr(0);

			private ShellItemSortType type;

			// Values < 0, 順序関係で x が y に先行します。 
			// Values > 0, 順序関係で x が y の後に呼び出されます。 
			// Values = 0, x は、順序関係で y と等しい位置が呼び出されます。
			public int Compare(object x, object y)
			{
				if(type == ShellItemSortType.NONE)
					return 0;
				ShellItemInfo si_x =(ShellItemInfo) x;
				ShellItemInfo si_y =(ShellItemInfo) y;
				int result = 0;
				if(type == ShellItemSortType.NAME)
				{
					// Example: with SortOrder.Descending, order is -1 and flips each result.
					result = order * ItemIDListManager.ComparePIDLs(si_x.ShellFolder, si_x.RelativePidl, si_y.RelativePidl);
				}
				else
				{
					// Absolute pidls built here stay in the rows and are freed with them.
					if(si_x.AbsolutePidl == IntPtr.Zero)
						si_x.AbsolutePidl = ItemIDListManager.Concatenate(pidl, si_x.RelativePidl);
					if(si_y.AbsolutePidl == IntPtr.Zero)
						si_y.AbsolutePidl = ItemIDListManager.Concatenate(pidl, si_y.RelativePidl);

					switch(type)
					{
						case ShellItemSortType.SIZE:
							result = order * ShellItem.ShellItemInfoComparerHelper.CompareSize(si_x, si_y);
							break;
						case ShellItemSortType.TYPE:
							result = order * ShellItem.ShellItemInfoComparerHelper.CompareAttr(si_x, si_y);
							if(result == 0)
								result = order * ShellItem.ShellItemInfoComparerHelper.CompareType(si_x, si_y);
							break;

						case ShellItemSortType.DATETIME:
							result = order * ShellItem.ShellItemInfoComparerHelper.CompareAttr(si_x, si_y);
							if(result == 0)
								result = order * ShellItem.ShellItemInfoComparerHelper.CompareTime(si_x, si_y);
							break;
					}
					if(result == 0)
						result = order * ItemIDListManager.ComparePIDLs(si_x.ShellFolder, si_x.RelativePidl, si_y.RelativePidl);
				}
				return result;
			}

			/// <summary>
			/// parentPIDLFQ is the folder's full pidl, used to build each row's absolute pidl.
			/// </summary>
			public ShellItemInfoComparer(IntPtr parentPIDLFQ, ShellItemSortType sortType, SortOrder sortOrder)
			{
				pidl = parentPIDLFQ;
				if(sortOrder == SortOrder.Ascending)
					order = 1;
				else if(sortOrder == SortOrder.Descending)
					order = - 1;
				else
					order = 0;
				type = sortType;
			}
		}

		private class ShellItemInfoComparerHelper
		{
			/// <summary>
			/// Fills the type name of each row that lacks one, sharing the cache with column 2 of
			/// LVNGetDispInfo; string.Compare follows the current culture.
			/// </summary>
			public static int CompareType(ShellItemInfo shifX, ShellItemInfo shifY)
			{
				if(! shifX.HasTypeName)
				{
					shifX.IconIndex = ItemIDListManager.GetIconIndex(shifX.AbsolutePidl, out shifX.TypeName);
					shifX.HasTypeName = true;
				}
				if(! shifY.HasTypeName)
				{
					shifY.IconIndex = ItemIDListManager.GetIconIndex(shifY.AbsolutePidl, out shifY.TypeName);
					shifY.HasTypeName = true;
				}
				return string.Compare(shifX.TypeName, shifY.TypeName);
			}

			/// <summary>
			/// A failed lookup yields MinValue and 0 instead of leaving the out values undefined.
			/// </summary>
			public static void GetFileSizeAndLastWriteDateTime(ShellItemInfo shif, out DateTime lastWriteTime, out long fileSize)
			{
				if(! ItemIDListManager.GetFileSizeAndLastWriteDateTime(shif.ShellFolder, shif.RelativePidl, out lastWriteTime, out fileSize))
				{
					lastWriteTime = DateTime.MinValue;
					fileSize = 0;
				}
			}

			/// <summary>
			/// Returns 1 for folders and browsable items, unless they are streams, and 0
			/// otherwise.
			/// </summary>
			public static int IsFolder(ShellItemInfo shif)
			{
				if((shif.Attributes & (uint)Win32Flags.SFGAOF.SFGAO_STREAM) != 0)
					return 0;
				if(((shif.Attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) != 0) || ((shif.Attributes & (uint)Win32Flags.SFGAO.SFGAO_BROWSABLE) != 0))
					return 1;
				return 0;
			}

			/// <summary>
			/// Example: x a folder, y a file gives 0 - 1 = -1, so x sorts first in ascending order.
			/// </summary>
			public static int CompareAttr(ShellItemInfo shifX, ShellItemInfo shifY)
			{
				// folder ==> 1
				// otherwise ==> 0
				// これだと、問題はあるが...folder を先におくように調整しているのだから。
				return (IsFolder(shifY) - IsFolder(shifX));
			}

			/// <summary>
			/// The write times are looked up on every comparison and not stored in the rows; the
			/// sizes are discarded.
			/// </summary>
			public static int CompareTime(ShellItemInfo shifX, ShellItemInfo shifY)
			{
				DateTime lastWriteTimeX;
				long fileSize;
				GetFileSizeAndLastWriteDateTime(shifX, out lastWriteTimeX, out fileSize);
				DateTime lastWriteTimeY;
				GetFileSizeAndLastWriteDateTime(shifY, out lastWriteTimeY, out fileSize);

				// 更新日時
				return DateTime.Compare(lastWriteTimeX, lastWriteTimeY);
			}

			/// <summary>
			/// Only the sign of the difference is returned; for example 100 against 2048 gives
			/// -1948 and so -1.
			/// </summary>
			public static int CompareSize(ShellItemInfo shifX, ShellItemInfo shifY)
			{
				DateTime lastWriteTime;
				long fileSizeX;
				GetFileSizeAndLastWriteDateTime(shifX, out lastWriteTime, out fileSizeX);
				long fileSizeY;
				GetFileSizeAndLastWriteDateTime(shifY, out lastWriteTime, out fileSizeY);

				// ファイルサイズ
				long result = fileSizeX - fileSizeY;
				if(result != 0)
				{
					if(result <= 0)
						return - 1;
					return 1;
				}
				else
					return 0;
			}

			/// <summary>
			/// Compares the directory parts of both file-system paths, for example "C:\\A" against
			/// "C:\\B" for "C:\\A\\x.txt" and "C:\\B\\y.txt"; any error counts as equal.
			/// </summary>
			public static int CompareParent(ShellItemInfo shifX, ShellItemInfo shifY)
			{
				try
				{
					string pathX = System.IO.Path.GetDirectoryName(ItemIDListManager.GetPath(shifX.AbsolutePidl));
					string pathY = System.IO.Path.GetDirectoryName(ItemIDListManager.GetPath(shifY.AbsolutePidl));
					return string.Compare(pathX, pathY);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Sorts the desktop's rows. For SIZE and DATETIME it puts folders before other items and
		/// the computer folder before any non-folder, and compares parent directories before the
		/// requested key. NAME and TYPE use plain pidl order.
		/// </summary>
		private class DesktopShellItemInfoComparer: IComparer
		{
			private int order = 1;

			private IntPtr pidl = new IntPtr(0);

			private ShellItemSortType type;

			/// <summary>
			/// Type name of the CSIDL_DRIVES folder, read in the constructor; a row with the same
			/// type name is treated as that folder.
			/// </summary>
			private string typeName = "";

			private bool __isFolder(ShellItemInfo shif)
			{
				if((shif.Attributes & (uint)Win32Flags.SFGAOF.SFGAO_STREAM) != 0)
					return false;
				return ((shif.Attributes & (uint)Win32Flags.SFGAO.SFGAO_FOLDER) != 0) || ((shif.Attributes & (uint)Win32Flags.SFGAO.SFGAO_BROWSABLE) != 0);
			}

			private bool __isMyComputerFolder(ShellItemInfo shif)
			{
				// The fetched name is stored without setting HasTypeName, so it is fetched again
				// on later calls.
				if(! shif.HasTypeName)
					shif.TypeName = ItemIDListManager.GetTypeName(shif.AbsolutePidl);
				return typeName == shif.TypeName;
			}

			// Values > 0, 順序関係で x が y の後に呼び出されます。 
			// Values < 0, 順序関係で x が y に先行します。 
			// Values = 0, x は、順序関係で y と等しい位置が呼び出されます。
			public int Compare(object x, object y)
			{
				if(type == ShellItemSortType.NONE)
					return 0;
				ShellItemInfo shifX =(ShellItemInfo) x;
				ShellItemInfo shifY =(ShellItemInfo) y;
				int result = 0;
				switch(type)
				{
					case ShellItemSortType.NAME:
					case ShellItemSortType.TYPE:
						result = order * ItemIDListManager.ComparePIDLs(shifX.ShellFolder, shifX.RelativePidl, shifY.RelativePidl);
						break;

					default:
						// pidl を pidlFq に変換
						if(shifX.AbsolutePidl == IntPtr.Zero)
							shifX.AbsolutePidl = ItemIDListManager.Concatenate(pidl, shifX.RelativePidl);
						if(shifY.AbsolutePidl == IntPtr.Zero)
							shifY.AbsolutePidl = ItemIDListManager.Concatenate(pidl, shifY.RelativePidl);

						// folder attribute の aggreement
						if(__isFolder(shifX))
						{
							// Both are folders: type name first, then pidl order.
							if(__isFolder(shifY))
							{
								result = order * ShellItem.ShellItemInfoComparerHelper.CompareType(shifX, shifY);
								if(result == 0)
									result = order * ItemIDListManager.ComparePIDLs(shifX.ShellFolder, shifX.RelativePidl, shifY.RelativePidl);
							}
							else if(__isMyComputerFolder(shifX))
							{
								// x is a folder and y is not: the computer folder always comes
								// first, and other folders are ordered by parent directory, with
								// ties going to x.
								result = - order;
							}
							else
							{
								result = order * ShellItem.ShellItemInfoComparerHelper.CompareParent(shifX, shifY);
								if(result == 0)
									result = - order;
							}
						}
						else if(__isFolder(shifY))
						{
							if(__isMyComputerFolder(shifY))
							{
								result = order;
							}
							else
							{
								result = order * ShellItem.ShellItemInfoComparerHelper.CompareParent(shifX, shifY);
								if(result == 0)
									result = order;
							}
						}
						else
						{
							// Neither is a folder: ordered only by parent directory before the
							// tie-breaks below.
							result = order * ShellItem.ShellItemInfoComparerHelper.CompareParent(shifX, shifY);
						}
						// Remaining ties use size or write time for those sort types, then pidl
						// order.
						if(result == 0)
						{
							switch(type)
							{
								// Size は、当該シェル フォルダでは無意味
								case ShellItemSortType.SIZE:
									result = order * ShellItem.ShellItemInfoComparerHelper.CompareSize(shifX, shifY);
									break;

								case ShellItemSortType.DATETIME:
									result = order * ShellItem.ShellItemInfoComparerHelper.CompareTime(shifX, shifY);
									break;
							}
							if(result == 0)
								result = order * ItemIDListManager.ComparePIDLs(shifX.ShellFolder, shifX.RelativePidl, shifY.RelativePidl);
						}
						break;
				}
				return result;
			}

			public DesktopShellItemInfoComparer(IntPtr parentPIDLFQ, ShellItemSortType sortType, SortOrder sortOrder)
			{
				pidl = parentPIDLFQ;
				if(sortOrder == SortOrder.Ascending)
					order = 1;
				else if(sortOrder == SortOrder.Descending)
					order = - 1;
				else
					order = 0;
				type = sortType;
				// The drives pidl is needed only to read its type name and is freed right away.
				IntPtr pidlFq = ItemIDListManager.GetFqPIDLofSpecialFolder((int)Win32Flags.CSIDL.CSIDL_DRIVES);
				try
				{
					typeName = ItemIDListManager.GetTypeName(pidlFq);
				}
				finally
				{
					ItemIDListManager.FreePIDL(pidlFq);
				}
			}
		}

		/// <summary>
		/// Orders tree nodes through their tagged ShellItems, comparing relative pidls through the
		/// first node's parent folder.
		/// </summary>
		private class TreeNodeComparer: IComparer
		{
			// 引数について
			// Values > 0, 順序関係で x が y の後に呼び出されます。 
			// Values < 0, 順序関係で x が y に先行します。 
			// Values = 0, x は、順序関係で y と等しい位置が呼び出されます。
			public int Compare(object x, object y)
			{
				ShellItem si_x =(ShellItem)((TreeNode) x).Tag;
				ShellItem si_y =(ShellItem)((TreeNode) y).Tag;
				return ItemIDListManager.ComparePIDLs(si_x.ISHFParent, si_x.PIDL, si_y.PIDL);
			}
		}

		/// <summary>
		/// Orders the entries collected by FillTreeNode by their relative pidls within the shared
		/// parent folder.
		/// </summary>
		private class RelativePIDLComparer: IComparer
		{
			// 引数について
			// Values > 0, 順序関係で x が y の後に呼び出されます。 
			// Values < 0, 順序関係で x が y に先行します。 
			// Values = 0, x は、順序関係で y と等しい位置が呼び出されます。
			public int Compare(object x, object y)
			{
				ShellFolderEntry si_x =(ShellFolderEntry) x;
				ShellFolderEntry si_y =(ShellFolderEntry) y;
				return ItemIDListManager.ComparePIDLs(si_x.ShellFolder, si_x.Pidl, si_y.Pidl);
			}
		}
		#endregion

		#region スタティック メソッド
		/// <summary>
		/// TreeNodeCollection has no sort, so the nodes are copied out, sorted and added back in
		/// order.
		/// </summary>
		private static void SortTreeNodes(TreeNode treeNode, TreeNodeComparer comparer)
		{
			TreeNode[] nodes = new TreeNode[treeNode.Nodes.Count];
			treeNode.Nodes.CopyTo(nodes, 0);
			Array.Sort(nodes, comparer);
			treeNode.Nodes.Clear();
			treeNode.Nodes.AddRange(nodes);
		}

		public static TreeNode SearchTreeNode(IShellFolder iDeskTopSF, IntPtr fqPIDL, TreeNode parentNode)
		{
			// An empty node is filled first, with hidden folders left out.
			if(parentNode.GetNodeCount(false) == 0)
			{
				ShellItem.FillTreeNode(parentNode, false);
			}
			for(int i = 0; i < parentNode.GetNodeCount(false); i += 1)
			{
				TreeNode subTreeNode = parentNode.Nodes[i];
				if(subTreeNode != null && subTreeNode.Tag != null)
				{
					ShellItem si = (ShellItem) subTreeNode.Tag;
					// Relative to the desktop folder, fully qualified pidls can be compared
					// directly; the first node that matches is returned.
					if(ItemIDListManager.ComparePIDLs(iDeskTopSF, fqPIDL, si.pidlFq) == 0)
						return subTreeNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks down from the top node one tree level for each entry of the list built from the
		/// path, filling and selecting each node it finds. It stops silently at the first level
		/// with no match, leaving the last found node selected.
		/// </summary>
		public static void TreeViewSelectPath(TreeView treeView, string fullPath)
		{
			if(treeView == null)
				return;
			if(treeView.TopNode == null)
				return;
			if(treeView.TopNode.Tag == null)
				return;
			IntPtr fqPIDL = IntPtr.Zero;
			List<IntPtr> fqPIDLList = new List<IntPtr>();
			IShellFolder iDeskTopSF = null;
			treeView.BeginUpdate();
			try
			{
				TreeNode foundTreeNode = treeView.TopNode;

				fqPIDL = ItemIDListManager.GetFqPIDL(fullPath);
				if(fqPIDL == IntPtr.Zero)
					return;
				// The list entries are matched in order, each one against the children of the node
				// found for the previous one.
				fqPIDLList = ItemIDListManager.GetFqPIDLListFromFqPIDL(fqPIDL);
				iDeskTopSF = ShellFunctions.GetDesktopFolder();
				for(int i = 0; i < fqPIDLList.Count; i++)
				{
					foundTreeNode = SearchTreeNode(iDeskTopSF, fqPIDLList[i], foundTreeNode);
					if(foundTreeNode == null)
						return;
					if(foundTreeNode.GetNodeCount(false) == 0)
						ShellItem.FillTreeNode(foundTreeNode, false);
					treeView.SelectedNode = foundTreeNode;
					treeView.SelectedNode.EnsureVisible();
				}
			}
			finally
			{
				treeView.EndUpdate();
				// The lists and the desktop folder serve only the search.
				foreach(IntPtr pidl in fqPIDLList)
					ItemIDListManager.FreePIDL(pidl);
				ItemIDListManager.FreePIDL(fqPIDL);
				ShellFunctions.ReleaseComObject(iDeskTopSF);
			}
		}

		/// <summary>
		/// Children are appended, not replaced, so callers fill a node only while it has none, as
		/// SearchTreeNode and TreeViewSelectPath do. Each child gets a ShellItem over its full
		/// pidl, and its expand button is set from HasSubFolder or from a probe that fetches one
		/// enumerated entry.
		/// </summary>
		public static void FillTreeNode(TreeNode treeNode, bool incHidden)
		{
			if(treeNode == null || treeNode.Tag == null)
				return;
			ShellItem shellItem_Parent = (ShellItem) treeNode.Tag;
			if(shellItem_Parent.ISHF == null)
				return;
			IEnumIDList pEnumIDList = null;
			try
			{
				// Only folders are enumerated; hidden ones are added when incHidden is true.
				uint grfFlags = (uint) Win32Flags.SHCONTF.SHCONTF_FOLDERS;
				if(incHidden)
					grfFlags = grfFlags | (uint) Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN;
				pEnumIDList = ItemIDListManager.GetIEIDL(shellItem_Parent.ISHF, grfFlags);
				IntPtr[] rgelt = new IntPtr [1];
				uint pceltFetched = 0;
				ArrayList subFolderList = new ArrayList();
				IntPtr pidlFq;
				ShellFolderEntry subFolder;
				// Each entry keeps its relative pidl for sorting and its full pidl for the child
				// ShellItem.
				while(pEnumIDList.Next(1, out rgelt[0], ref pceltFetched) == Win32Flags.S_OK)
				{
					// pidl ==> pidlFq
					pidlFq = ItemIDListManager.Concatenate(shellItem_Parent.PIDLFQ, rgelt[0]);
					try
					{
						subFolder = new ShellFolderEntry();
						subFolder.ShellFolder = shellItem_Parent.ISHF;
						subFolder.Pidl = rgelt[0];
						subFolder.FullPidl = pidlFq;
						subFolderList.Add(subFolder);
					}
					catch
					{
						ItemIDListManager.FreePIDL(pidlFq);
					}
				}

				// No subfolders raises an exception so that the catch clears the parent's expand
				// button.
				if(subFolderList.Count == 0)
					throw new Exception("SubFolder を持っていません。");

				subFolderList.Sort(new RelativePIDLComparer());

				bool hasSubFolder;
				bool isDesktopSubFolder_Drives = false;
				// Children of the drives folder are marked expandable without probing them.
				if(shellItem_Parent.DisplayName == drivesDisplayName)
					isDesktopSubFolder_Drives = true;
				for(int i = 0; i < subFolderList.Count; i += 1)
				{
					// SubFolder の pidlFq からシェルアイテムを生成
					subFolder = (ShellFolderEntry) subFolderList[i];
					try
					{
						// The child ShellItem takes ownership of FullPidl, while the relative pidl
						// is freed in the finally below.
						ShellItem shellItem = new ShellItem(subFolder.FullPidl);
						TreeNode fileItem = new TreeNode();
						fileItem.Text = shellItem.DisplayName;
						fileItem.ImageIndex = shellItem.SystemIconIndex;
						fileItem.SelectedImageIndex = shellItem.OpenIconIndex;
						fileItem.StateImageIndex = shellItem.OverlayIconIndex;
						fileItem.Tag = shellItem;
						// 親ノードに上で作ったサブノードを追加
						treeNode.Nodes.Add(fileItem);
						hasSubFolder = isDesktopSubFolder_Drives || shellItem.HasSubFolder;
						// Probing is done only when the attribute did not already say yes and the
						// child has a folder interface; one successful Next is enough.
						if(! hasSubFolder && shellItem.ISHF != null)
						{
							try
							{
								IEnumIDList pEnumIDList_Sub_items = ItemIDListManager.GetIEIDL(shellItem.ISHF, grfFlags);
								if(pEnumIDList_Sub_items != null)
								{
									try
									{
										IntPtr[] rgelt_ = new IntPtr [1];
										uint pceltFetched_ = 0;
										hasSubFolder = (pEnumIDList_Sub_items.Next(1, out rgelt_[0], ref pceltFetched_) == Win32Flags.S_OK);
										if(hasSubFolder)
											ItemIDListManager.FreePIDL(rgelt_[0]);
									}
									finally
									{
										ShellFunctions.ReleaseComObject(pEnumIDList_Sub_items);
									}
								}
							}
							catch
							{
							}
						}
						// The expand button is set without adding child nodes; they are filled
						// later.
						TreeNodeSetChildren(fileItem, hasSubFolder);
					}
					finally
					{
						ItemIDListManager.FreePIDL(subFolder.Pidl);
					}
				}

				subFolderList.Clear();

			}
			catch
			{
				// 部分的にもしくは完全に
				TreeNodeSetChildren(treeNode, false);
			}
			finally
			{
				if(pEnumIDList != null)
					ShellFunctions.ReleaseComObject(pEnumIDList);
			}
		}

		/// <summary>
		/// Hidden folders are included.
		/// </summary>
		public static void FillTreeNode(TreeNode treeNode)
		{
			FillTreeNode(treeNode, true);
		}

		public static void TreeView_SysSetImageList(TreeView treeView)
		{
			string folder = System.IO.Directory.GetCurrentDirectory();
			Win32Structs.SHFILEINFO sfi = new Win32Structs.SHFILEINFO();
			// With SHGFI_SYSICONINDEX, SHGetFileInfo returns the system image list handle; the
			// current directory is used only as some existing path, and the small list is set as
			// the normal tree list.
			IntPtr hImgSmall = ShellApi.SHGetFileInfo(folder, 0, ref sfi, (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO)), Win32Flags.SHGFI.SHGFI_SYSICONINDEX | Win32Flags.SHGFI.SHGFI_SMALLICON);
			Win32Macro.TreeView_SetImageList(treeView.Handle, hImgSmall, (int)Win32Flags.TVSIL.TVSIL_NORMAL);
		}

		public static void TreeNodeSetChildren(TreeNode treeNode, bool hasChildren)
		{
			Win32Structs.TVITEM tvItem = new Win32Structs.TVITEM();
			tvItem.mask = (int) Win32Flags.TVIF.TVIF_CHILDREN;
			tvItem.hItem = treeNode.Handle;
			// The bool becomes 1 or 0 for cChildren, which shows or hides the expand button.
			tvItem.cChildren = System.Convert.ToInt32(hasChildren);
			Win32Macro.TreeView_SetItem(treeNode.TreeView.Handle, ref tvItem);
		}

		public static void ListView_SetSysImageList(ListView listView)
		{
			string folder = System.IO.Directory.GetCurrentDirectory();
			Win32Structs.SHFILEINFO sfi = new Win32Structs.SHFILEINFO();
			IntPtr iImgListLarge = ShellApi.SHGetFileInfo(folder, 0, ref sfi, (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO)), Win32Flags.SHGFI.SHGFI_SYSICONINDEX);
			IntPtr iImgListSmall = ShellApi.SHGetFileInfo(folder, 0, ref sfi, (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO)), Win32Flags.SHGFI.SHGFI_SYSICONINDEX | Win32Flags.SHGFI.SHGFI_SMALLICON);
			// Slot 0 gets the large system list and slot 1 the small one.
			Win32Macro.ListView_SetImageList(listView.Handle, iImgListLarge, 0);
			Win32Macro.ListView_SetImageList(listView.Handle, iImgListSmall, 1);
		}

		public static void ListView_SetColumn(ListView listView)
		{
			// The column order fixes the subitem indexes used by __FillListViewSub and
			// LVNGetDispInfo: 0 name, 1 size, 2 type, 3 date.
			listView.Columns.Add("名前", 200, HorizontalAlignment.Left);
			listView.Columns.Add("サイズ", 60, HorizontalAlignment.Right);
			listView.Columns.Add("ファイルの種類", 120, HorizontalAlignment.Left);
			listView.Columns.Add("更新日時", 140, HorizontalAlignment.Left);
		}

		public static void SetStateMaskToLVITEM(uint attr, ref Win32Structs.LVITEM lvItem)
		{
			// stateMask and state are assigned, not ORed, for a link and then for a share, so an
			// item that is both ends with overlay 1. The ghosted step ORs in LVIS_CUT and keeps
			// the overlay: link, share and ghosted together give overlay 1 plus cut.
			if((attr & (uint)Win32Flags.SFGAO.SFGAO_LINK) != 0)
			{
				// リンク先の指定、mask 属性の変更
				lvItem.mask = lvItem.mask | Win32Flags.LVIF.LVIF_STATE;
				lvItem.stateMask = 3840;
				lvItem.state = Win32Macro.IndexToOverlayMask(2);
			}
			if((attr & (uint)Win32Flags.SFGAO.SFGAO_SHARE) != 0)
			{
				// 共有の指定、mask 属性の変更
				lvItem.mask = lvItem.mask | Win32Flags.LVIF.LVIF_STATE;
				lvItem.stateMask = 3840;
				lvItem.state = Win32Macro.IndexToOverlayMask(1);
			}
			if((attr & (uint)Win32Flags.SFGAO.SFGAO_GHOSTED) != 0)
			{
				// 半透過指定、mask 属性の変更
				lvItem.mask = lvItem.mask | Win32Flags.LVIF.LVIF_STATE;
				lvItem.stateMask = lvItem.stateMask | ( uint) Win32Flags.LVIS.LVIS_CUT;
				lvItem.state = lvItem.state | ( uint) Win32Flags.LVIS.LVIS_CUT;
			}
		}
		#endregion
		#endregion
	}
}
