/*
 * Checks ShellItem and the ItemIDListManager helpers against a temporary tree holding a.txt (5
 * bytes), .hidden (1 byte), link.txt, and sub with b.dat (9 bytes) and inner. Items are built from
 * paths, special-folder ids, or a parent folder plus a relative PIDL, and what they report is
 * compared with System.IO. Names sorts display names ordinally so results do not depend on
 * enumeration order. SHFOPFolder binds a path as a folder by first getting its parent folder and
 * relative PIDL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torridex.Win32Lib;
using Xunit;

namespace Torridex.Tests
{
	public class ShellItemTests
	{
		/// <summary>
		/// Folders, non-folders and hidden entries together.
		/// </summary>
		const Win32Flags.SHCONTF All = Win32Flags.SHCONTF.SHCONTF_FOLDERS | Win32Flags.SHCONTF.SHCONTF_NONFOLDERS | Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN;

		static string[] Names(ShellItem[] items)
		{
			// Ordinal order puts .hidden ahead of a.txt because '.' sorts before letters.
			return items.Select(item => item.DisplayName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void ShellItemReportsAFileAsTheFileSystemHasIt()
		{
			using (TempTree tree = new TempTree())
			using (ShellItem item = new ShellItem(tree["a.txt"]))
			{
				FileInfo info = new FileInfo(tree["a.txt"]);
				Assert.Equal("a.txt", item.DisplayName);
				Assert.Equal("TXT File", item.TypeName);
				Assert.Equal(5, item.FileSize);
				Assert.Equal(info.LastWriteTime, item.LastWriteTime, TimeSpan.FromSeconds(1));
				Assert.Equal(info.CreationTime, item.CreationTime, TimeSpan.FromSeconds(1));
				Assert.Equal(info.LastAccessTime, item.LastAccessTime, TimeSpan.FromSeconds(1));
				Assert.True(item.IsFileSystem);
				Assert.False(item.IsFolder);
				Assert.False(item.IsHidden);
				Assert.False(item.IsLink);
				Assert.True(item.HasFindData);
				Assert.Equal(tree["a.txt"], item.Path);
				// A file and a folder get different system icon indexes.
				Assert.NotEqual(item.SystemIconIndex, new ShellItem(tree["sub"]).SystemIconIndex);
			}
		}

		[Fact]
		public void ShellItemFlagsHiddenFilesLinksAndFolders()
		{
			using (TempTree tree = new TempTree())
			{
				Assert.True(new ShellItem(tree[".hidden"]).IsHidden);
				Assert.True(new ShellItem(tree["link.txt"]).IsLink);
				ShellItem sub = new ShellItem(tree["sub"]);
				Assert.True(sub.IsFolder);
				// sub contains the folder inner, while inner has no child folder.
				Assert.True(sub.HasSubFolder);
				Assert.False(new ShellItem(tree["sub/inner"]).HasSubFolder);
				Assert.Equal("File folder", sub.TypeName);
				// A folder's open icon differs from its closed one.
				Assert.NotEqual(sub.SystemIconIndex, sub.OpenIconIndex);
			}
		}

		[Fact]
		public void GetSubItemsListsChildrenWithTheirSummedSize()
		{
			using (TempTree tree = new TempTree())
			using (ShellItem folder = new ShellItem(tree.Root))
			{
				long size;
				ShellItem[] children = folder.GetSubItems(All, out size);
				Assert.Equal(new[] { ".hidden", "a.txt", "link.txt", "sub" }, Names(children));
				// The summed size counts only file bytes: 1 (.hidden) + 5 (a.txt) + link.txt's
				// length, and sub adds nothing.
				Assert.Equal(children.Sum(child => child.FileSize), size);
				Assert.Equal(1 + 5 + new FileInfo(tree["link.txt"]).Length, size);
			}
		}

		[Fact]
		public void EnumerationFlagsChooseFoldersFilesAndHiddenItems()
		{
			using (TempTree tree = new TempTree())
			using (ShellItem folder = new ShellItem(tree.Root))
			{
				long size;
				Assert.Equal(new[] { "sub" }, Names(folder.GetSubItems(Win32Flags.SHCONTF.SHCONTF_FOLDERS, out size)));
				// Without SHCONTF_INCLUDEHIDDEN, .hidden is left out of both the list and the
				// size.
				Assert.Equal(new[] { "a.txt", "link.txt" }, Names(folder.GetSubItems(Win32Flags.SHCONTF.SHCONTF_NONFOLDERS, out size)));
				// Rearranged, this says size equals link.txt's length + 5, that is link.txt plus
				// a.txt only, so .hidden's byte is not counted.
				Assert.Equal(10, size - new FileInfo(tree["link.txt"]).Length + 5);
				// Enumerating a file rather than a folder throws a plain Exception.
				Assert.Throws<Exception>(() => new ShellItem(tree["a.txt"]).GetSubItems(All, out size));
			}
		}

		[Fact]
		public void DesktopAndDrivesFoldersGiveTheirChildren()
		{
			long size;
			using (ShellItem desktop = new ShellItem(Win32Flags.CSIDL.CSIDL_DESKTOP))
			{
				ShellItem[] children = desktop.GetSubItems(Win32Flags.SHCONTF.SHCONTF_FOLDERS, out size);
				// The desktop's single folder child is the file-system root, '/'.
				Assert.Equal("/", children.Single().Path);
			}
			using (ShellItem drives = new ShellItem(Win32Flags.CSIDL.CSIDL_DRIVES))
			{
				ShellItem[] children = drives.GetSubItems(Win32Flags.SHCONTF.SHCONTF_FOLDERS, out size);
				// /tmp is among the drives folder's children, and its display name matches the
				// special-folder name lookup.
				Assert.Contains("/tmp", children.Select(child => child.Path));
				Assert.Equal(ItemIDListManager.GetSpecialFolderDisplayName(Win32Flags.CSIDL.CSIDL_DRIVES), drives.DisplayName);
			}
		}

		[Fact]
		public void FillListViewAddsARowPerChildWithFourColumns()
		{
			using (TempTree tree = new TempTree())
			using (ShellItem folder = new ShellItem(tree.Root))
			using (ListView list = new ListView())
			{
				// Columns are set up before FillListView, which writes four texts per row: name,
				// size, type and date.
				ShellItem.ListView_SetColumn(list);
				// The date and time formats are joined with a space, as the expected text below
				// shows.
				long size = folder.FillListView(list, "yyyy-MM-dd", "HH:mm");
				Dictionary<string, ListViewItem> rows = list.Items.Cast<ListViewItem>().ToDictionary(row => row.Text);
				Assert.Equal(new[] { ".hidden", "a.txt", "link.txt", "sub" }, rows.Keys.OrderBy(k => k, StringComparer.Ordinal));
				ListViewItem a = rows["a.txt"];
				Assert.Equal("1 KB", a.SubItems[1].Text);
				Assert.Equal("TXT File", a.SubItems[2].Text);
				Assert.Equal(File.GetLastWriteTime(tree["a.txt"]).ToString("yyyy-MM-dd HH:mm"), a.SubItems[3].Text);
				// A folder's size column is empty rather than 0 KB.
				Assert.Equal("", rows["sub"].SubItems[1].Text);
				// FillListView returns the same summed file size as GetSubItems.
				Assert.Equal(1 + 5 + new FileInfo(tree["link.txt"]).Length, size);
			}
		}

		[Fact]
		public void AttributesAreAnsweredOnlyForTheAskedBits()
		{
			using (TempTree tree = new TempTree())
			{
				IntPtr relative;
				IShellFolder parent = ItemIDListManager.GetParentIShlFldr(tree["sub"], out relative);
				IntPtr[] pidls = { relative };
				uint folder = (uint)Win32Flags.SFGAO.SFGAO_FOLDER;
				uint hidden = (uint)Win32Flags.SFGAO.SFGAO_HIDDEN;
				uint stream = (uint)Win32Flags.SFGAOF.SFGAO_STREAM;
				// Only asked bits come back: sub is a folder, but neither hidden nor a stream.
				Assert.Equal(folder, ItemIDListManager.GetAttributes(parent, pidls, folder));
				Assert.Equal(0u, ItemIDListManager.GetAttributes(parent, pidls, hidden));
				Assert.Equal(0u, ItemIDListManager.GetAttributes(parent, pidls, stream));
				uint asked = folder | (uint)Win32Flags.SFGAO.SFGAO_FILESYSTEM | (uint)Win32Flags.SFGAO.SFGAO_HASSUBFOLDER | hidden | stream;
				// Asking for five bits returns folder, filesystem and has-subfolder; the hidden
				// and stream bits come back cleared.
				Assert.Equal(asked & ~hidden & ~stream, ItemIDListManager.GetAttributes(parent, pidls, asked));
				IShellFolder sub = ItemIDListManager.GetIShlFldr(parent, relative);
				IntPtr file = ItemIDListManager.GetPIDL(sub, "b.dat");
				// For the file b.dat the answer flips: stream is set and folder is not.
				Assert.Equal(stream, ItemIDListManager.GetAttributes(sub, new[] { file }, stream | folder));
			}
		}

		[Fact]
		public void CompareIDsPutsFoldersFirstThenNamesIgnoringCase()
		{
			using (TempTree tree = new TempTree())
			{
				File.WriteAllText(tree["B.txt"], "");
				IShellFolder folder = SHFOPFolder(tree.Root);
				IntPtr a = ItemIDListManager.GetPIDL(folder, "a.txt");
				IntPtr b = ItemIDListManager.GetPIDL(folder, "B.txt");
				IntPtr sub = ItemIDListManager.GetPIDL(folder, "sub");
				// Results are exactly -1, 0 or 1, and a.txt sorts before B.txt because case is
				// ignored.
				Assert.Equal(-1, ItemIDListManager.ComparePIDLs(folder, a, b));
				Assert.Equal(1, ItemIDListManager.ComparePIDLs(folder, b, a));
				// A folder sorts before any file regardless of name.
				Assert.Equal(-1, ItemIDListManager.ComparePIDLs(folder, sub, a));
				// A copied PIDL compares equal, so the comparison is by content, not by pointer.
				Assert.Equal(0, ItemIDListManager.ComparePIDLs(folder, a, ItemIDListManager.Copy(a)));
			}
		}

		static IShellFolder SHFOPFolder(string path)
		{
			IntPtr relative;
			IShellFolder parent = ItemIDListManager.GetParentIShlFldr(path, out relative);
			// Binding a child folder takes its parent folder and its PIDL relative to that parent.
			return ItemIDListManager.GetIShlFldr(parent, relative);
		}

		[Fact]
		public void TypeNamesComeFromTheExtension()
		{
			using (TempTree tree = new TempTree())
			{
				File.WriteAllText(tree["noext"], "");
				// b.dat gives DAT File, a name without extension gives plain File, and a folder
				// gives File folder.
				Assert.Equal("DAT File", ItemIDListManager.GetTypeName(ItemIDListManager.GetFqPIDL(tree["sub/b.dat"])));
				Assert.Equal("File", ItemIDListManager.GetTypeName(ItemIDListManager.GetFqPIDL(tree["noext"])));
				Assert.Equal("File folder", ItemIDListManager.GetTypeName(ItemIDListManager.GetFqPIDL(tree["sub"])));
			}
		}

		[Fact]
		public void ItemIDListManagerWorksOnPathsAndLists()
		{
			using (TempTree tree = new TempTree())
			{
				IntPtr pidl = ItemIDListManager.GetFqPIDL(tree["sub/b.dat"]);
				Assert.Equal(tree["sub/b.dat"], ItemIDListManager.GetPath(pidl));
				uint depth = ItemIDListManager.GetItemCount(pidl);
				// The PIDL depth equals the number of '/'-separated parts; a path shaped like
				// /t/sub/b.dat splits into 4, counting the empty part before the first slash.
				Assert.Equal((uint)tree["sub/b.dat"].Split('/').Length, depth);
				IntPtr parent = ItemIDListManager.GetParentPIDL(pidl);
				Assert.Equal(tree["sub"], ItemIDListManager.GetPath(parent));
				IntPtr last = ItemIDListManager.CopyOfLastItem(pidl);
				Assert.Equal(1u, ItemIDListManager.GetItemCount(last));
				// Parent plus a copy of the last item rebuilds a list of identical size and bytes.
				IntPtr joined = ItemIDListManager.Concatenate(parent, last);
				Assert.Equal(ItemIDListManager.GetSize(pidl), ItemIDListManager.GetSize(joined));
				Assert.Equal(ItemIDListManager.GetByteArray(pidl), ItemIDListManager.GetByteArray(joined));
				// The same join done on byte arrays gives a PIDL that resolves to the original
				// path.
				IntPtr fromBytes = ItemIDListManager.GetPidlFromByteArray(ItemIDListManager.ConcatIDLByteArray(ItemIDListManager.GetByteArray(parent), ItemIDListManager.GetByteArray(last)));
				Assert.Equal(tree["sub/b.dat"], ItemIDListManager.GetPath(fromBytes));
				// GetSize counts the 2-byte zero terminator of an item ID list and GetItemSize
				// does not, so a 20-byte item forms a 22-byte list.
				Assert.Equal(ItemIDListManager.GetItemSize(last), (int)ItemIDListManager.GetSize(ItemIDListManager.GetLastItem(pidl)) - 2);
				// The last item resolves to its name against the folder that holds it, sub.
				Assert.Equal("b.dat", ItemIDListManager.GetName(SHFOPFolder(tree["sub"]), last, 0));
				Assert.True(ItemIDListManager.GetIconIndex(pidl) >= 0);
			}
		}

		[Fact]
		public void SetNameRenamesTheFileAndSearchPIDLFindsIt()
		{
			using (TempTree tree = new TempTree())
			{
				IntPtr relative;
				IShellFolder parent = ItemIDListManager.GetParentIShlFldr(tree["sub/b.dat"], out relative);
				// SetName renames the file on disk and updates relative through ref to the new
				// item.
				Assert.True(ItemIDListManager.SetName(parent, ref relative, 0, "c.dat"));
				Assert.True(File.Exists(tree["sub/c.dat"]));
				Assert.False(File.Exists(tree["sub/b.dat"]));
				Assert.Equal("c.dat", ItemIDListManager.GetName(parent, relative, 0));
				Assert.NotEqual(IntPtr.Zero, ItemIDListManager.SearchPIDL(parent, "c.dat"));
				Assert.Equal(IntPtr.Zero, ItemIDListManager.SearchPIDL(parent, "b.dat"));
				// Renaming to the name of the existing folder inner fails and returns false.
				Assert.False(ItemIDListManager.SetName(parent, ref relative, 0, "inner"));
			}
		}

		[Fact]
		public void SpecialFoldersAreLookedUp()
		{
			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			Assert.Equal(home, ItemIDListManager.GetSpecialFolderPath(Win32Flags.CSIDL.CSIDL_PROFILE));
			// The drives folder resolves to '/', and the desktop's PIDL has no items at all.
			Assert.Equal("/", ItemIDListManager.GetPath(ItemIDListManager.GetFqPIDLofSpecialFolder((int)Win32Flags.CSIDL.CSIDL_DRIVES)));
			Assert.Equal(0u, ItemIDListManager.GetItemCount(ItemIDListManager.GetFqPIDLofSpecialFolder((int)Win32Flags.CSIDL.CSIDL_DESKTOP)));
			// A flag value on its own names no folder: it gives no PIDL and an empty display name.
			Assert.Equal(IntPtr.Zero, ItemIDListManager.GetFqPIDLofSpecialFolder((int)Win32Flags.CSIDL.CSIDL_FLAG_CREATE));
			Assert.Equal("", ItemIDListManager.GetSpecialFolderDisplayName(Win32Flags.CSIDL.CSIDL_FLAG_DONT_VERIFY));
			ArrayList found;
			// The display-name search returns its matches in found, and Computer maps to
			// CSIDL_DRIVES.
			Assert.True(ItemIDListManager.SearchSpFolderDisplayName("Computer", out found));
			Assert.Equal(Win32Flags.CSIDL.CSIDL_DRIVES, ((ItemIDListManager.SpecialFolderInfo)found[0]).CSIDLValue);
			Assert.False(ItemIDListManager.SearchSpFolderDisplayName("no such folder", out found));
			string name = Path.GetFileName(home);
			// IsSpecialFolder takes the bare folder name and replaces it through ref with the full
			// path.
			Assert.True(SHFOP.IsSpecialFolder(ref name));
			Assert.Equal(home, name);
		}

		[Fact]
		public void APathThatDoesNotExistGivesNoItem()
		{
			using (TempTree tree = new TempTree())
			{
				Assert.Equal(IntPtr.Zero, ItemIDListManager.GetFqPIDL(tree["missing.txt"]));
				// A missing path does not throw: the item is empty and reports no file-system
				// status and no find data.
				ShellItem item = new ShellItem(tree["missing.txt"]);
				Assert.Equal("", item.DisplayName);
				Assert.False(item.IsFileSystem);
				Assert.False(item.HasFindData);
				Win32Structs.WIN32_FIND_DATA data = new Win32Structs.WIN32_FIND_DATA();
				string missing = tree["missing.txt"];
				Assert.False(SHFOP.GetFindData(ref missing, ref data));
			}
		}

		[Fact]
		public void SHFOPHelpersListMatchingFilesAndFormatSizes()
		{
			using (TempTree tree = new TempTree())
			{
				File.WriteAllText(tree["sub/c.txt"], "1234567");
				ArrayList files = new ArrayList();
				// The mask search walks subfolders, finding sub/c.txt beside the root's a.txt and
				// link.txt, and returns their byte total, 5 + 7 + link.txt's length.
				long size = SHFOP.GetFileListMSK(tree.Root, "*.txt", files, false);
				Assert.Equal(new[] { tree["a.txt"], tree["link.txt"], tree["sub/c.txt"] }, files.Cast<string>().OrderBy(f => f, StringComparer.Ordinal));
				Assert.Equal(5 + 7 + new FileInfo(tree["link.txt"]).Length, size);
				// A folder that does not exist yields 0.
				Assert.Equal(0, SHFOP.GetFileListMSK(tree["missing"], "*.txt", files, false));
				// files is reused without clearing, so for the FILEOBJECT cast below to hold, this
				// call must leave no earlier strings in it; with an empty mask and true it lists
				// b.dat and c.txt as FILEOBJECT entries.
				SHFOP.GetFileListMSK(tree["sub"], "", files, true);
				Assert.Equal(new[] { "b.dat", "c.txt" }, files.Cast<SHFOP.FILEOBJECT>().Select(f => f.fileInfo.FindData.Name).OrderBy(n => n));
				Assert.Equal("DAT File", files.Cast<SHFOP.FILEOBJECT>().First(f => f.fileInfo.FindData.Name == "b.dat").fileInfo.SHFileInfo.szTypeName);
				Assert.Equal("0 KB", SHFOP.formatKBSize(0));
				// Any non-zero size under 1 KB shows as 1 KB, not 0 KB.
				Assert.Equal("1 KB", SHFOP.formatKBSize(1));
				Assert.Equal("2 KB", SHFOP.formatKBSize(1536));
				// Other sizes round to the nearest kilobyte: 1535 bytes is about 1.499 KB and
				// shows 1, while 1536 is exactly 1.5 and shows 2.
				Assert.Equal(new[] { "1 KB", "1 KB", "3 KB" }, new long[] { 1024, 1535, 3072 }.Select(SHFOP.formatKBSize));
				// Thousands are grouped with a comma, so 1234 KB shows as 1,234 KB.
				Assert.Equal("1,234 KB", SHFOP.formatKBSize(1234 * 1024));
				Win32Structs.WIN32_FIND_DATA data = new Win32Structs.WIN32_FIND_DATA();
				string path = tree["sub/*.dat"];
				// A wildcard path finds b.dat, the only .dat file in sub, and fills in its 9-byte
				// size and its write time.
				Assert.True(SHFOP.GetFindData(ref path, ref data));
				Assert.Equal(9u, data.nFileSizeLow);
				Assert.Equal(File.GetLastWriteTime(tree["sub/b.dat"]), SHFOP.FileTimeToDateTime(data.ftLastWriteTime), TimeSpan.FromSeconds(1));
				path = tree["sub"];
				// A plain folder path gives false.
				Assert.False(SHFOP.GetFindData(ref path, ref data));
			}
		}
	}
}
