/*
 * Drives a FileListView subclass inside a shown Form against a temporary folder tree, checking
 * rows, columns, icons, selection, focus, sorting and root changes, and then fills TreeViews from
 * ShellItems. Show sets the files' sizes and write times and removes link.txt before assigning the
 * root, so every list test starts from the same five rows. ClickableFileListView sends header
 * clicks straight to OnColumnClick and reads the rows back by index, so the tests can assert the
 * current display order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torridex.Win32Lib;
using Torridex.Windows.Forms;
using Xunit;
using ItemChangedEventArgs = Torridex.Windows.Forms.ItemChangedEventArgs;

namespace Torridex.Tests
{
	/// <summary>A FileListView whose header clicks arrive as a click on the form would bring them.</summary>
	class ClickableFileListView : FileListView
	{
		public void ClickColumn(int column)
		{
			OnColumnClick(new ColumnClickEventArgs(column));
		}

		/// <summary>
		/// Reads only the first ShellItemCount rows by index, so the array is the list's current
		/// display order.
		/// </summary>
		public string[] Rows
		{
			get { return Enumerable.Range(0, ShellItemCount).Select(i => Items[i].Text).ToArray(); }
		}
	}

	public class FileListViewTests
	{
		/// <summary>
		/// Sizes become 1 (.hidden), 2 (c.dat), 5 (a.txt) and 3000 (big.log) bytes, and write dates
		/// 2019, 2020 and 2021, so size and date sorts each have one distinct order.
		/// </summary>
		static ClickableFileListView Show(Form form, TempTree tree)
		{
			File.SetLastWriteTime(tree["a.txt"], new DateTime(2020, 1, 1));
			File.WriteAllText(tree["big.log"], new string('x', 3000));
			File.SetLastWriteTime(tree["big.log"], new DateTime(2021, 1, 1));
			File.WriteAllText(tree["c.dat"], "12");
			File.SetLastWriteTime(tree["c.dat"], new DateTime(2019, 1, 1));
			// With link.txt gone, the root lists exactly the five rows the tests name.
			File.Delete(tree["link.txt"]);
			ClickableFileListView list = new ClickableFileListView();
			list.View = View.Details;
			form.Controls.Add(list);
			form.Show();
			list.RootShellItem = new ShellItem(tree.Root);
			return list;
		}

		[Fact]
		public void FileListViewShowsAFolderAndReportsTheSelection()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ClickableFileListView list = Show(form, tree);
				// Folders come before files, and name order puts .hidden first because '.' sorts
				// before letters.
				Assert.Equal(new[] { "sub", ".hidden", "a.txt", "big.log", "c.dat" }, list.Rows);
				ListViewItem row = list.Items[2];
				// The 5-byte a.txt shows as 1 KB, so a non-zero size under one kilobyte is not
				// shown as 0 KB.
				Assert.Equal(new[] { "a.txt", "1 KB", "TXT File", "2020/01/01 00:00:00" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
				Assert.NotEqual(list.Items[0].ImageIndex, row.ImageIndex);
				List<ItemChangedEventArgs> changes = new List<ItemChangedEventArgs>();
				list.OnItemChanged += delegate(object sender, ItemChangedEventArgs e) { changes.Add(e); };
				list.Items[2].Selected = true;
				list.Items[4].Selected = true;
				Assert.Equal(new[] { tree["a.txt"], tree["c.dat"] }, list.GetSelectedItemPathList().Cast<string>());
				Assert.Equal(new[] { "a.txt", "c.dat" }, list.GetSelectedItemDisplayNameList().Cast<string>());
				IntPtr[] pidls = list.GetSelectedItemRelativePIDLList().Cast<IntPtr>().ToArray();
				// The relative PIDLs are used only after a full collection and finalizer pass, so
				// the path check holds only if they do not depend on objects that finalizers free.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.KeepAlive(new string('x', 4096));
				Assert.Equal(new[] { tree["a.txt"], tree["c.dat"] }, pidls.Select(p => ItemIDListManager.GetPath(ItemIDListManager.Concatenate(list.RootShellItem.PIDLFQ, p))));
				Assert.Equal(new[] { 2, 4 }, list.SelectedShellItemIndices.Cast<int>());
				// Each programmatic selection raises one OnItemChanged carrying that row's index,
				// in the order the rows were selected.
				Assert.Equal(new[] { 2, 4 }, changes.Select(c => c.Index));
				Assert.All(changes, c => Assert.Equal((uint)Win32Enums.LVIS.SELECTED, c.NewState & (uint)Win32Enums.LVIS.SELECTED));
				list.SelectAll();
				Assert.Equal(5, list.SelectedShellItemIndices.Count);
				list.ClearSelection();
				Assert.Empty(list.SelectedShellItemIndices);
				list.FocusedItemIndex = 3;
				Assert.Equal(3, list.FocusedItemIndex);
				// 9 is past the last row (4), so the assignment is ignored and focus stays on 3.
				list.FocusedItemIndex = 9;
				Assert.Equal(3, list.FocusedItemIndex);
				Assert.Equal(tree["big.log"], list.GetShellItem(3).Path);
				// Index 5 is one past the last row and yields null rather than throwing.
				Assert.Null(list.GetShellItem(5));
			}
		}

		[Fact]
		public void ColumnClicksSortBySizeAndReverseOnTheSecondClick()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ClickableFileListView list = Show(form, tree);
				list.ClickColumn(1);
				// The size sort keeps the folder first, then files by 1, 2, 5 and 3000 bytes.
				Assert.Equal(new[] { "sub", ".hidden", "c.dat", "a.txt", "big.log" }, list.Rows);
				list.ClickColumn(1);
				// A second click on the same column reverses the whole list, folder included, so
				// sub ends up last.
				Assert.Equal(new[] { "big.log", "a.txt", "c.dat", ".hidden", "sub" }, list.Rows);
				list.ClickColumn(0);
				// Switching back to the name column starts ascending again instead of keeping the
				// reversed direction.
				Assert.Equal(new[] { "sub", ".hidden", "a.txt", "big.log", "c.dat" }, list.Rows);
				list.ClickColumn(0);
				Assert.Equal(new[] { "c.dat", "big.log", "a.txt", ".hidden", "sub" }, list.Rows);
			}
		}

		[Fact]
		public void TypeAndDateSortsKeepFoldersFirst()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ClickableFileListView list = Show(form, tree);
				// The date changes after the rows were filled, yet the date sort below puts
				// .hidden last, so the sort sees the new time.
				File.SetLastWriteTime(tree[".hidden"], new DateTime(2022, 1, 1));
				list.ClickColumn(2);
				Assert.Equal(new[] { "sub", "c.dat", ".hidden", "big.log", "a.txt" }, list.Rows);
				list.ClickColumn(3);
				// Ascending by date: c.dat 2019, a.txt 2020, big.log 2021, .hidden 2022, with the
				// folder ahead of all.
				Assert.Equal(new[] { "sub", "c.dat", "a.txt", "big.log", ".hidden" }, list.Rows);
				list.ClickColumn(3);
				Assert.Equal(new[] { ".hidden", "big.log", "a.txt", "c.dat", "sub" }, list.Rows);
			}
		}

		[Fact]
		public void ARootSetAgainRefillsAndANullRootIsIgnored()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ClickableFileListView list = Show(form, tree);
				int changed = 0;
				list.OnRootShellItemChanged += delegate { changed++; };
				ShellItem root = list.RootShellItem;
				list.ClickColumn(1);
				// Assigning the same root refills the rows and drops the size sort from the click
				// above, returning to name order.
				list.RootShellItem = root;
				Assert.Equal(new[] { "sub", ".hidden", "a.txt", "big.log", "c.dat" }, list.Rows);
				// A null root is ignored: the old root and its five rows stay, and no change event
				// fires.
				list.RootShellItem = null;
				Assert.Same(root, list.RootShellItem);
				Assert.Equal(5, list.ShellItemCount);
				list.RootShellItem = new ShellItem(tree["sub"]);
				Assert.Equal(new[] { "inner", "b.dat" }, list.Rows);
				Assert.Equal(new[] { tree["sub/b.dat"] }, new[] { list.GetShellItem(1).Path });
				// Two changes are counted, the same root assigned again and the sub root; the null
				// assignment adds nothing.
				Assert.Equal(2, changed);
				// A row deleted from the virtual list leaves the rows after it one place up.
				IntPtr deleted = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32Structs.NMLISTVIEW)));
				// Only iItem is set, and item 0 is inner, the first row under sub.
				Marshal.StructureToPtr(new Win32Structs.NMLISTVIEW { iItem = 0 }, deleted, false);
				Message message = Message.Create(list.Handle, 0x204E, IntPtr.Zero, deleted);
				list.RootShellItem.LVNDeleteItem(ref message);
				Marshal.FreeHGlobal(deleted);
				Assert.Equal("b.dat", list.RootShellItem.GetVirtualListViewShellItem(0).DisplayName);
				// A list without a root takes the delete-all notification too.
				FileListView bare = new FileListView();
				form.Controls.Add(bare);
				Exception thrown = null;
				System.Threading.ThreadExceptionEventHandler handler = delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { thrown = e.Exception; };
				Application.ThreadException += handler;
				// The handler records any exception routed to Application.ThreadException during
				// the call and is detached again before the assertion.
				bare.DeleteAllItems();
				Application.ThreadException -= handler;
				Assert.Null(thrown);
			}
		}

		[Fact]
		public void FolderTreeFillsSortedChildFoldersAndSelectsAPath()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				Directory.CreateDirectory(tree["Alpha"]);
				Directory.CreateDirectory(tree["sub/inner/deep"]);
				TreeView view = new TreeView();
				form.Controls.Add(view);
				form.Show();
				// The tree shows folders only: of the root's entries just Alpha and sub appear, in
				// sorted order.
				new ShellItem(tree.Root).FillTreeView(view);
				TreeNode top = view.Nodes.Cast<TreeNode>().Single();
				Assert.Equal(Path.GetFileName(tree.Root), top.Text);
				Assert.Equal(new[] { "Alpha", "sub" }, top.Nodes.Cast<TreeNode>().Select(n => n.Text));
				Assert.NotNull(view.ImageList);
				Assert.NotEqual(top.ImageIndex, top.SelectedImageIndex);

				TreeView desktop = new TreeView();
				form.Controls.Add(desktop);
				new ShellItem(Win32Flags.CSIDL.CSIDL_DESKTOP).FillTreeView(desktop);
				// Selecting from the desktop node walks down the path and expands each ancestor,
				// so the found node's parent is expanded.
				ShellItem.TreeViewSelectPath(desktop, tree["sub/inner/deep"]);
				Assert.Equal(tree["sub/inner/deep"], ((ShellItem)desktop.SelectedNode.Tag).Path);
				Assert.True(desktop.SelectedNode.Parent.IsExpanded);
				// An unknown path leaves the previous selection in place.
				ShellItem.TreeViewSelectPath(desktop, tree["missing"]);
				Assert.Equal(tree["sub/inner/deep"], ((ShellItem)desktop.SelectedNode.Tag).Path);
			}
		}
	}
}
