/*
 * Drives the ShellView control on a real form against a TempTree folder, checking listing,
 * selection, extension filtering, view mode, default-command handling and the CIDA reader. Show
 * docks a new view, shows the form and calls Open, which keeps the ShellItem in the form's Tag so
 * its folder object lives as long as the form. HostedList reaches the ListView inside the shell
 * view window so tests can read or drive it directly. The nested usings dispose the form before
 * the TempTree deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torridex.Win32Lib;
using Torridex.Windows.Forms;
using Xunit;
using ItemChangedEventArgs = Torridex.Windows.Forms.ItemChangedEventArgs;

namespace Torridex.Tests
{
	public class ShellViewTests
	{
		/// <summary>Shows the folder in a ShellView on a form; the form must be disposed.</summary>
		static ShellView Show(Form form, string folder)
		{
			ShellView view = new ShellView();
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
			Open(view, folder);
			return view;
		}

		/// <summary>The ShellItem owns the folder object, so the form keeps it while the view shows it.</summary>
		static void Open(ShellView view, string folder)
		{
			ShellItem item = new ShellItem(folder);
			view.FindForm().Tag = item;
			view.CurrentFolder = item.ISHF;
		}

		static ListView HostedList(ShellView view)
		{
			// Single throws unless the control behind ShellViewWnd holds exactly one ListView.
			return Control.FromHandle(view.ShellViewWnd).Controls.OfType<ListView>().Single();
		}

		[Fact]
		public void ShellViewListsTheFolderAndReportsTheSelection()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ShellView view = Show(form, tree.Root);
				// ItemCount counts only children: a.txt, link.txt and sub, with .hidden not
				// listed, while ItemPathList also starts with the folder's own path, so it has
				// four entries.
				Assert.Equal(3, view.ItemCount);
				Assert.Equal(new[] { tree.Root, tree["a.txt"], tree["link.txt"], tree["sub"] }, view.ItemPathList.OrderBy(p => p, StringComparer.Ordinal));
				List<ItemChangedEventArgs> changes = new List<ItemChangedEventArgs>();
				view.OnItemChanged += delegate(object sender, ItemChangedEventArgs e) { changes.Add(e); };
				// Child indexes here have no folder entry in front.
				int a = view.GetChildIndexFromDisplayName("a.txt");
				int sub = view.GetChildIndexFromDisplayName("sub");
				Assert.True(view.ApplySelectionType(a, Win32Flags.SVSIF.SVSI_SELECT));
				Assert.True(view.ApplySelectionType(sub, Win32Flags.SVSIF.SVSI_SELECT));
				Assert.Equal(2, view.SelectedItemCount);
				// SelectedNames gives full paths and SelectedDisplayNames bare names, both in the
				// order the items were selected.
				Assert.Equal(new[] { tree["a.txt"], tree["sub"] }, view.SelectedNames);
				Assert.Equal(new[] { "a.txt", "sub" }, view.SelectedDisplayNames);
				// OnItemChanged fires once per selection with that item's child index.
				Assert.Equal(new[] { a, sub }, changes.Select(c => c.Index));
				// SelectedFqPIDLs is zero-based, so [1] is sub, the second item selected.
				Assert.Equal(tree["sub"], ItemIDListManager.GetPath(view.SelectedFqPIDLs[1]));
				view.FocusedItemIndex = sub;
				Assert.Equal(sub, view.FocusedItemIndex);
				Assert.Equal(tree["a.txt"], view[a].Path);
				IntPtr pidlA = ItemIDListManager.GetFqPIDL(tree["a.txt"]);
				// GetIndexFromFqPIDL counts the folder entry at 0, so a.txt sits one past its
				// child index.
				Assert.Equal(a + 1, view.GetIndexFromFqPIDL(pidlA));
				// Forcing a collection and pending finalizers checks that the lookup below and
				// pidlA itself still work afterwards.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				Assert.Equal(a, view.GetChildIndexFromFqPIDL(pidlA));
				Assert.Equal(tree["a.txt"], ItemIDListManager.GetPath(pidlA));
				Assert.Equal(-1, view.GetIndexFromDisplayName("missing"));
				// ShellItemList also begins with the folder, then the children.
				Assert.Equal(new[] { Path.GetFileName(tree.Root), "a.txt" }, view.ShellItemList.Take(2).Select(i => i.DisplayName));
				view.ApplySelectionType(a, Win32Flags.SVSIF.SVSI_DESELECT);
				Assert.Equal(new[] { "sub" }, view.SelectedDisplayNames);
				// Deleting link.txt through the shell, with no confirmation, must drop it from the
				// view's list without a reopen.
				SHFOPTests.Prepare(Win32Flags.TwFuncOption.wDELETE, "", Win32Flags.TfFlagsOption.NOCONFIRMATION, tree["link.txt"]);
				Assert.True(SHFOP.Execute());
				Assert.DoesNotContain("link.txt", view.ItemDisplayNameList);
			}
		}

		[Fact]
		public void ExtensionKeepsMatchingFilesAndFolders()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				File.WriteAllText(tree["c.LOG"], "");
				File.WriteAllText(tree[".d.txt"], "");
				ShellView view = Show(form, tree.Root);
				// A "txt" filter keeps matching files and every folder; .d.txt is still not
				// listed.
				view.Extension = "txt";
				Assert.Equal(new[] { "a.txt", "link.txt", "sub" }, view.ItemDisplayNameList.Skip(1).OrderBy(n => n));
				// Entries are split on ';', a leading dot is optional and matching ignores case,
				// so "log" keeps c.LOG.
				view.Extension = "log;.Dat";
				Assert.Equal(new[] { "c.LOG", "sub" }, view.ItemDisplayNameList.Skip(1).OrderBy(n => n));
				// The filter carries over to a newly opened folder; clearing it afterwards brings
				// back both children of sub.
				Open(view, tree["sub"]);
				Assert.Equal(new[] { "b.dat", "inner" }, view.ItemDisplayNameList.Skip(1).OrderBy(n => n));
				view.Extension = "";
				Assert.Equal(2, view.ItemCount);
			}
		}

		[Fact]
		public void ViewModeIsUsedWhenTheViewIsMade()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ShellView view = new ShellView();
				form.Controls.Add(view);
				form.Show();
				// Set before Open, so the view is created in details mode; the later FVM_LIST
				// change applies to the existing list.
				view.ViewMode = Win32Flags.FOLDERVIEWMODE.FVM_DETAILS;
				Open(view, tree.Root);
				Assert.Equal(View.Details, HostedList(view).View);
				view.Size = new System.Drawing.Size(321, 123);
				// Resizing the control resizes the hosted shell view window to the same size.
				Assert.Equal(new System.Drawing.Size(321, 123), Control.FromHandle(view.ShellViewWnd).Size);
				view.ViewMode = Win32Flags.FOLDERVIEWMODE.FVM_LIST;
				Assert.Equal(View.List, HostedList(view).View);
			}
		}

		[Fact]
		public void DefaultCommandGivesTheItemsAndLetsTheHandlerKeepTheDefault()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ShellView view = Show(form, tree.Root);
				List<string> chosen = new List<string>();
				bool keepDefault = true;
				view.ShellViewDefaultCommand += delegate(object sender, ShellViewDefCmdArgs e)
				{
					Assert.True(e.doDefaultAction);
					// shellItems is 1-based.
					for (int i = 1; i <= e.shellItems.Count; i++)
					{
						chosen.Add(ItemIDListManager.GetPath(e.shellItems.GetFqPIDL(i)));
					}
					e.doDefaultAction = keepDefault;
				};
				ListView list = HostedList(view);
				list.Items.Cast<ListViewItem>().Single(row => row.Text == "a.txt").Selected = true;
				// Invokes the protected OnItemActivate to act like a double-click on the selected
				// row.
				typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
				Assert.Equal(new[] { tree["a.txt"] }, chosen);
				// OnDefaultCommand returns 1 when the handler leaves doDefaultAction true and 0
				// when it clears it.
				Assert.Equal(1u, view.OnDefaultCommand(null));
				keepDefault = false;
				Assert.Equal(0u, view.OnDefaultCommand(null));
			}
		}

		[Fact]
		public void CIDAShellItemsReadsTheViewsDataObject()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			{
				ShellView view = Show(form, tree["sub"]);
				IntPtr ppv = IntPtr.Zero;
				Assert.Equal(0u, view.IShellViewObj.GetItemObject(0x80000002, ref ShellGUIDs.IID_IDataObject, ref ppv));
				Torridex.Win32Lib.IDataObject data = (Torridex.Win32Lib.IDataObject)Marshal.GetObjectForIUnknown(ppv);
				using (CIDAShellItems items = new CIDAShellItems(data))
				{
					// sub holds b.dat and inner, so two items.
					Assert.Equal(2, items.Count);
					Assert.Equal(tree["sub"], ItemIDListManager.GetPath(items.fqPIDLFolder));
					Assert.Equal(new[] { tree["sub/b.dat"], tree["sub/inner"] }, new[] { 1, 2 }.Select(i => ItemIDListManager.GetPath(items.GetFqPIDL(i))).OrderBy(p => p));
					// Index 3 is past Count and -1 is below 1; both give IntPtr.Zero instead of
					// throwing.
					Assert.Equal(IntPtr.Zero, items.GetFqPIDL(3));
					Assert.Equal(IntPtr.Zero, items[-1]);
				}
				Win32Structs.FORMATETC format = new Win32Structs.FORMATETC();
				format.cfFormat = Win32Api.RegisterClipboardFormat("Shell IDList Array");
				format.tymed = Win32Flags.TYMED.TYMED_HGLOBAL;
				Win32Structs.STGMEDIUM medium = new Win32Structs.STGMEDIUM();
				Assert.Equal(0u, data.GetData(ref format, ref medium));
				// The same CIDA read from the locked HGLOBAL of the "Shell IDList Array" format.
				CIDAShellItems fromPointer = new CIDAShellItems(Win32Api.GlobalLock(medium.hGlobal));
				Assert.Equal(tree["sub/inner"], ItemIDListManager.GetPath(fromPointer.GetFqPIDL(2)));
				Win32Api.ReleaseStgMedium(ref medium);
				// Both null inputs throw exactly Exception, as Assert.Throws does not accept
				// subclasses.
				Assert.Throws<Exception>(() => new CIDAShellItems(IntPtr.Zero));
				Assert.Throws<Exception>(() => new CIDAShellItems((Torridex.Win32Lib.IDataObject)null));
			}
		}
	}
}
