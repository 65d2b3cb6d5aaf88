/*
 * Exercises SHFOP, whose operation is set in static fields (source list, target folder, operation,
 * options, file-list flag) and then run with Execute, against a temporary tree holding a.txt,
 * link.txt, sub/b.dat and sub/inner. Prepare resets those fields before every run, because they
 * persist between calls and between tests. Dialogs and popup menus opened by a blocking call are
 * answered by WinForms timers that tick while that call is running, polling for the window and
 * then clicking or posting input. Other tests cover the shell copy, cut, paste and delete
 * commands, the property window and the private list-string builder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torridex.Win32Lib;
using Xunit;

namespace Torridex.Tests
{
	public class SHFOPTests
	{
		/// <summary>
		/// FromFFList is cleared before adding because the static list would otherwise keep the
		/// previous run's sources; GetFileList false makes AimedFiles hold plain path strings.
		/// </summary>
		internal static void Prepare(Win32Flags.TwFuncOption operation, string toFolder, Win32Flags.TfFlagsOption options, params string[] from)
		{
			SHFOP.FromFFList.Clear();
			SHFOP.FromFFList.AddRange(from);
			SHFOP.ToFolder = toFolder;
			SHFOP.OperationF = operation;
			SHFOP.Options = options;
			SHFOP.GetFileList = false;
		}

		/// <summary>Clicks a button of the next dialog that opens, as a user would.</summary>
		static void Answer(string button)
		{
			// Polls every 100 ms over all open forms for a direct child Button with exactly this
			// text, then stops and clicks it once; call it before the call that opens the dialog,
			// since that call returns only after the dialog closes.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					Button found = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
					if (found != null)
					{
						timer.Stop();
						found.PerformClick();
						return;
					}
				}
			};
			timer.Start();
		}

		static string[] Trash()
		{
			// Top-level names in the recycle-bin folder, used to check where deletes with undo end
			// up.
			return Directory.GetFileSystemEntries(ItemIDListManager.GetSpecialFolderPath(Win32Flags.CSIDL.CSIDL_BITBUCKET)).Select(Path.GetFileName).ToArray();
		}

		[Fact]
		public void ExecuteCopiesWildcardedFilesAndListsThem()
		{
			using (TempTree tree = new TempTree())
			{
				Directory.CreateDirectory(tree["dest"]);
				// The only source is a wildcard; it matches a.txt and link.txt, both are copied,
				// and the sources stay in place.
				Prepare(Win32Flags.TwFuncOption.wCOPY, tree["dest"], Win32Flags.TfFlagsOption.NOCONFIRMATION, tree["*.txt"]);
				Assert.True(SHFOP.Execute());
				Assert.Equal("hello", File.ReadAllText(tree["dest/a.txt"]));
				Assert.True(File.Exists(tree["dest/link.txt"]));
				Assert.True(File.Exists(tree["a.txt"]));
				// Separators are turned into '/' and the list is sorted, so the comparison does
				// not depend on separator style or listing order.
				Assert.Equal(new[] { tree["a.txt"], tree["link.txt"] }, SHFOP.AimedFiles.Cast<string>().Select(f => f.Replace('\\', '/')).OrderBy(f => f));
				Assert.False(SHFOP.Abort);
				// A wildcard without a folder is expanded in the current directory.
				string current = Directory.GetCurrentDirectory();
				// The current directory is process-wide, so it is restored in finally even if an
				// assertion fails.
				Directory.SetCurrentDirectory(tree["sub"]);
				try
				{
					Prepare(Win32Flags.TwFuncOption.wCOPY, tree["dest"], Win32Flags.TfFlagsOption.NOCONFIRMATION, "*.dat");
					Assert.True(SHFOP.Execute());
					Assert.Equal("123456789", File.ReadAllText(tree["dest/b.dat"]));
				}
				finally
				{
					Directory.SetCurrentDirectory(current);
				}
			}
		}

		[Fact]
		public void ExecuteMovesRenamesAndDeletes()
		{
			using (TempTree tree = new TempTree())
			{
				// NOCONFIRMMKDIR lets the move create the missing folder new without asking.
				Prepare(Win32Flags.TwFuncOption.wMOVE, tree["new"], Win32Flags.TfFlagsOption.NOCONFIRMMKDIR, tree["sub/b.dat"]);
				Assert.True(SHFOP.Execute());
				Assert.True(File.Exists(tree["new/b.dat"]));
				Assert.False(File.Exists(tree["sub/b.dat"]));
				Prepare(Win32Flags.TwFuncOption.wRENAME, tree["z.txt"], 0, tree["a.txt"]);
				Assert.True(SHFOP.Execute());
				Assert.Equal("hello", File.ReadAllText(tree["z.txt"]));
				// A wildcard target keeps the source's base name and takes the new extension, so
				// z.txt becomes z.dat.
				Prepare(Win32Flags.TwFuncOption.wRENAME, tree["*.dat"], 0, tree["z.txt"]);
				Assert.True(SHFOP.Execute());
				Assert.Equal("hello", File.ReadAllText(tree["z.dat"]));
				Prepare(Win32Flags.TwFuncOption.wDELETE, "", Win32Flags.TfFlagsOption.NOCONFIRMATION, tree["z.dat"]);
				Assert.True(SHFOP.Execute());
				Assert.False(File.Exists(tree["z.dat"]));
				// With ALLOWUNDO the deleted folder goes to the recycle bin under its own name.
				Prepare(Win32Flags.TwFuncOption.wDELETE, "", Win32Flags.TfFlagsOption.NOCONFIRMATION | Win32Flags.TfFlagsOption.ALLOWUNDO, tree["new"]);
				Assert.True(SHFOP.Execute());
				Assert.False(Directory.Exists(tree["new"]));
				Assert.Contains(Path.GetFileName(tree["new"]), Trash());
			}
		}

		[Fact]
		public void AimedFilesWalkFoldersAsNamesOrFileObjects()
		{
			using (TempTree tree = new TempTree())
			{
				File.WriteAllText(tree["sub/inner/c.txt"], "c");
				// Copying the folder sub copies its whole subtree, but AimedFiles lists the files
				// found inside it, b.dat and inner/c.txt, not the folder.
				Prepare(Win32Flags.TwFuncOption.wCOPY, tree["dest"], Win32Flags.TfFlagsOption.NOCONFIRMMKDIR | Win32Flags.TfFlagsOption.NOCONFIRMATION, tree["sub"]);
				Assert.True(SHFOP.Execute());
				Assert.True(File.Exists(tree["dest/sub/inner/c.txt"]));
				Assert.Equal(new[] { tree["sub/b.dat"], tree["sub/inner/c.txt"] }, SHFOP.AimedFiles.Cast<string>().OrderBy(f => f));
				SHFOP.GetFileList = true;
				// With GetFileList true and Execute(true), AimedFiles holds FILEOBJECT entries
				// whose shell info carries each file's type name.
				Assert.True(SHFOP.Execute(true));
				Assert.Equal(new[] { "DAT File", "TXT File" }, SHFOP.AimedFiles.Cast<SHFOP.FILEOBJECT>().Select(f => f.fileInfo.SHFileInfo.szTypeName).OrderBy(t => t));
				// Execute(false) succeeds again but leaves AimedFiles empty, even though
				// GetFileList is still true.
				Assert.True(SHFOP.Execute(false));
				Assert.Empty(SHFOP.AimedFiles);
			}
		}

		[Fact]
		public void OnPreparedCanCancelTheOperation()
		{
			using (TempTree tree = new TempTree())
			{
				Prepare(Win32Flags.TwFuncOption.wDELETE, "", Win32Flags.TfFlagsOption.NOCONFIRMATION, tree["a.txt"]);
				// Setting execute to false in the OnPrepared handler makes Execute return false
				// and set Abort, leaving the files untouched.
				SHFOP.TSHFOPPreparedEvent cancel = delegate(object sender, ref bool execute) { execute = false; };
				SHFOP.OnPrepared += cancel;
				try
				{
					Assert.False(SHFOP.Execute());
					Assert.True(SHFOP.Abort);
					Assert.True(File.Exists(tree["a.txt"]));
					Prepare(Win32Flags.TwFuncOption.wMOVE, tree["new"], Win32Flags.TfFlagsOption.NOCONFIRMMKDIR, tree["a.txt"]);
					// The handler also runs before the missing target folder would be made, so
					// cancelling leaves no folder named new.
					Assert.False(SHFOP.Execute());
					Assert.False(Directory.Exists(tree["new"]));
				}
				finally
				{
					// OnPrepared is a static event, so the handler is removed in finally to keep
					// it from cancelling later tests.
					SHFOP.OnPrepared -= cancel;
				}
			}
		}

		[Fact]
		public void AMissingFolderIsMadeOnlyWhenTheUserAgrees()
		{
			using (TempTree tree = new TempTree())
			{
				// With options 0, making the missing folder new needs a confirmation dialog, which
				// Answer clicks: Cancel stops the move, OK lets it run.
				Prepare(Win32Flags.TwFuncOption.wMOVE, tree["new"], 0, tree["a.txt"]);
				Answer("Cancel");
				Assert.False(SHFOP.Execute());
				Assert.False(Directory.Exists(tree["new"]));
				Assert.True(File.Exists(tree["a.txt"]));
				Answer("OK");
				Assert.True(SHFOP.Execute());
				Assert.True(File.Exists(tree["new/a.txt"]));
			}
		}

		[Fact]
		public void ExecuteRefusesAnEmptyListAndACopyWithoutTarget()
		{
			using (TempTree tree = new TempTree())
			{
				// Three refusals follow: no sources at all, a copy with an empty target, and a
				// source that does not exist; none may leave files in dest.
				Prepare(Win32Flags.TwFuncOption.wCOPY, tree["dest"], Win32Flags.TfFlagsOption.NOCONFIRMMKDIR);
				Assert.False(SHFOP.Execute());
				Prepare(Win32Flags.TwFuncOption.wCOPY, "", Win32Flags.TfFlagsOption.NOCONFIRMMKDIR, tree["a.txt"]);
				Assert.False(SHFOP.Execute());
				Prepare(Win32Flags.TwFuncOption.wCOPY, tree["dest"], Win32Flags.TfFlagsOption.NOCONFIRMMKDIR, tree["missing.txt"]);
				Assert.False(SHFOP.Execute());
				Assert.False(Directory.Exists(tree["dest"]) && Directory.GetFiles(tree["dest"]).Length > 0);
			}
		}

		[Fact]
		public void BuildFileListStringEndsWithTwoNulsAndDropsEmptyNames()
		{
			// BuildFileListString is private, so it is reached through reflection.
			MethodInfo build = typeof(SHFOP).GetMethod("BuildFileListString", BindingFlags.Static | BindingFlags.NonPublic);
			// Each name ends in a NUL and the list gets one more, giving a double-NUL end; the
			// empty name is skipped, and a list with no non-empty name gives an empty string with
			// no terminators.
			Assert.Equal("a\0b\0\0", build.Invoke(null, new object[] { new ArrayList { "a", "", "b" } }));
			Assert.Equal("", build.Invoke(null, new object[] { new ArrayList() }));
			Assert.Equal("", build.Invoke(null, new object[] { new ArrayList { "" } }));
		}

		[Fact]
		public void ContextCommandsCopyPasteDeleteAndEmptyTheTrash()
		{
			using (TempTree tree = new TempTree())
			using (ShellItem item = new ShellItem(tree.Root))
			{
				// ISHF is the root bound as a shell folder; every PIDL below is relative to it.
				IShellFolder folder = item.ISHF;
				IntPtr[] file = { ItemIDListManager.GetPIDL(folder, "a.txt") };
				IntPtr[] sub = { ItemIDListManager.GetPIDL(folder, "sub") };
				SHFOP.CopyShellItems(folder, file, false);
				// Copy and then Paste into sub duplicates a.txt, and the source stays.
				SHFOP.PasteShellItems(folder, sub, false);
				Assert.Equal("hello", File.ReadAllText(tree["sub/a.txt"]));
				Assert.True(File.Exists(tree["a.txt"]));
				// Cut and then Paste into sub/inner moves the file, so the original is gone.
				SHFOP.CutShellItems(folder, file, false);
				SHFOP.PasteShellItems(folder, new[] { ItemIDListManager.GetPIDL(folder, "sub/inner") }, false);
				Assert.True(File.Exists(tree["sub/inner/a.txt"]));
				Assert.False(File.Exists(tree["a.txt"]));
				// DeleteShellItems sends link.txt to the recycle bin, where Trash finds it, and
				// EmptyRecycleBin(false) then clears the bin.
				SHFOP.DeleteShellItems(folder, new[] { ItemIDListManager.GetPIDL(folder, "link.txt") }, false);
				Assert.False(File.Exists(tree["link.txt"]));
				Assert.Contains("link.txt", Trash());
				SHFOP.EmptyRecycleBin(false);
				Assert.Empty(Trash());
				// Pasting onto sub/a.txt, a file rather than a folder, throws; Assert.Throws
				// demands exactly Exception, not a derived type.
				Assert.Throws<Exception>(() => SHFOP.PasteShellItems(folder, new[] { ItemIDListManager.GetPIDL(folder, "sub/a.txt") }, false));
			}
		}

		[Fact]
		public void ShowPropertySheetOpensAWindowWithTheDetails()
		{
			using (TempTree tree = new TempTree())
			{
				// The sheet opens without blocking and is found by the file name in its title; its
				// controls show the type, the size in bytes and the write time in default DateTime
				// text.
				SHFOP.ShowPropertySheet(tree["sub"], new ArrayList { "b.dat" }, false);
				Form sheet = Application.OpenForms.Cast<Form>().Single(f => f.Text.Contains("b.dat"));
				try
				{
					string[] lines = sheet.Controls.Cast<Control>().Select(c => c.Text).ToArray();
					Assert.Contains("Type: DAT File", lines);
					Assert.Contains("Size: 9 bytes", lines);
					Assert.Contains("Modified: " + File.GetLastWriteTime(tree["sub/b.dat"]), lines);
				}
				finally
				{
					// Disposed in finally so a failed assertion does not leave the window open for
					// later tests.
					sheet.Dispose();
				}
				// A current folder that cannot be bound falls back to the desktop, where full
				// paths still resolve.
				SHFOP.ShowPropertySheet(tree["a.txt"], new ArrayList { tree["sub/b.dat"] }, false);
				Application.OpenForms.Cast<Form>().Single(f => f.Text.Contains("b.dat")).Dispose();
			}
		}

		/// <summary>Queues a key or a click for a window as X does; SendKeys needs a window manager.</summary>
		static void Post(Control target, int msg, int wParam)
		{
			// Both types are internal to the Windows Forms assembly, so PostMessage is looked up
			// by name and the message number is converted to the Msg enum.
			Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			xplat.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new object[] { target.Handle, Enum.ToObject(msgType, msg), new IntPtr(wParam), IntPtr.Zero });
		}

		[Fact]
		public void EscapeOrAClickOutsideClosesThePopupMenuAndNothingRuns()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			using (ShellItem item = new ShellItem(tree.Root))
			{
				form.Show();
				string[] before = Directory.GetFileSystemEntries(tree.Root, "*", SearchOption.AllDirectories);
				// WM_KEYDOWN with Escape, then WM_LBUTTONDOWN on the form beside the menu.
				foreach (int msg in new[] { 0x100, 0x201 })
				{
					// ticks grows only on ticks while a menu is shown: the first such tick posts
					// the input, and if the menu is still open at 31 the timer closes it so
					// PopupContextMenu returns and the range check fails.
					int ticks = 0;
					Timer timer = new Timer();
					timer.Interval = 100;
					timer.Tick += delegate
					{
						if (form.ContextMenuStrip != null && ticks++ == 0)
						{
							Post(form, msg, msg == 0x100 ? (int)Keys.Escape : 1);
						}
						else if (ticks > 30)
						{
							form.ContextMenuStrip.Close();
						}
					};
					timer.Start();
					// PopupContextMenu blocks until the menu closes, which is why the input has to
					// come from the timer.
					SHFOP.PopupContextMenu(form.Handle, SHFOP.GetIContextMenu(item.ISHF, new[] { ItemIDListManager.GetPIDL(item.ISHF, "sub") }));
					timer.Dispose();
					Assert.InRange(ticks, 1, 30);
				}
				// No command ran, so the tree has the same entries as before.
				Assert.Equal(before, Directory.GetFileSystemEntries(tree.Root, "*", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void DoContextCommandAndThePopupMenuRunTheChosenCommand()
		{
			using (TempTree tree = new TempTree())
			using (Form form = new Form())
			using (ShellItem item = new ShellItem(tree["sub"]))
			{
				form.Show();
				IShellFolder folder = item.ISHF;
				SHFOP.CMCommandInfo info = new SHFOP.CMCommandInfo(false);
				info.ishfCurr = folder;
				info.pitemList = new[] { ItemIDListManager.GetPIDL(folder, "b.dat") };
				// DoContextCommand picks the command by this text; with (&C) it leaves b.dat where
				// the later Paste picks it up.
				info.commandString = "(&C)";
				SHFOP.DoContextCommand(info);
				IContextMenu menu = SHFOP.GetIContextMenu(folder, new[] { ItemIDListManager.GetPIDL(folder, "inner") });
				Assert.NotNull(SHFOP.GetIContextMenu2(menu));
				Timer timer = new Timer();
				timer.Interval = 100;
				timer.Tick += delegate
				{
					if (form.ContextMenuStrip != null)
					{
						timer.Stop();
						// Clicks the Paste(&P) entry of the popup for inner, which writes b.dat
						// there.
						form.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(entry => entry.Text == "Paste(&P)").PerformClick();
					}
				};
				timer.Start();
				SHFOP.PopupContextMenu(form.Handle, menu);
				Assert.Equal("123456789", File.ReadAllText(tree["sub/inner/b.dat"]));
				// Changing only the command text on the same info makes DoContextCommand throw a
				// plain Exception instead of running a command.
				info.commandString = "(&X)";
				Assert.Throws<Exception>(() => SHFOP.DoContextCommand(info));
			}
		}
	}
}
