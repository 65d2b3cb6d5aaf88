/*
 * Builds a single window that places each control of the library side by side, wires them
 * together, then runs it until it closes. The tree holds a ShellItem in each node's Tag. Selecting
 * a node fills it on demand and hands its item to the file list. The list's RootShellItem is then
 * the folder that the command buttons and the right-click menu act on, and after each command or
 * menu the list is given that RootShellItem again. The tree's first selection and the shell view's
 * folder wait for the form's Shown event.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torridex.Win32Lib;
using Torridex.Windows.Forms;

namespace Example
{
	/// <summary>
	/// Puts the library's controls on one form. The first argument is a folder for the shell
	/// parts (default: the current directory).
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// GetFullPath turns a relative argument into an absolute path against the current
			// directory, so the title and both ShellItems get the same full folder.
			string folder = args.Length > 0 ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory();
			Form form = new Form();
			form.Text = "Torridex example: " + folder;
			form.ClientSize = new Size(900, 640);

			GradPanel panel = new GradPanel();
			panel.Bounds = new Rectangle(10, 10, 280, 90);
			panel.Color1st = Color.Navy;
			panel.Color2nd = Color.SkyBlue;
			panel.Color3rd = Color.White;
			panel.Color4th = Color.Gold;
			panel.Direction = LinearGradientMode.Horizontal;
			form.Controls.Add(panel);

			GradButton button = new GradButton();
			button.Bounds = new Rectangle(20, 110, 160, 40);
			button.Text = "GradButton";
			button.Color1st = Color.White;
			button.Color2nd = Color.LightGreen;
			button.Color3rd = Color.Green;
			button.Color4th = Color.DarkGreen;
			form.Controls.Add(button);

			DValEdit date = new DValEdit();
			date.Bounds = new Rectangle(20, 160, 160, 24);
			form.Controls.Add(date);

			NValEdit number = new NValEdit();
			number.Bounds = new Rectangle(20, 190, 160, 24);
			form.Controls.Add(number);

			Label typed = new Label();
			typed.Bounds = new Rectangle(190, 160, 100, 54);
			form.Controls.Add(typed);
			// The values are read at each click, so the label shows what is typed at that moment:
			// the date on one line and the number on the next.
			button.Click += delegate { typed.Text = date.Value.StrDate + "\n" + number.Value; };

			FontComboBox fonts = new FontComboBox();
			fonts.Bounds = new Rectangle(20, 220, 200, 24);
			form.Controls.Add(fonts);

			ComboBox colorNames = new ComboBox();
			colorNames.DropDownStyle = ComboBoxStyle.DropDownList;
			colorNames.Bounds = new Rectangle(20, 250, 160, 24);
			colorNames.Items.AddRange(ExcelKnownColorsExtension.ExcelKnownColorsString);
			Panel swatch = new Panel();
			swatch.Bounds = new Rectangle(190, 250, 60, 24);
			colorNames.SelectedIndexChanged += delegate
			{
				Color color;
				ExcelKnownColorsExtension.TryParse((string)colorNames.SelectedItem, out color);
				swatch.BackColor = color;
			};
			// The handler is attached before this assignment, so this selection already raises
			// SelectedIndexChanged and colors the swatch before the form shows.
			colorNames.SelectedItem = "Sky_blue";
			form.Controls.Add(colorNames);
			form.Controls.Add(swatch);

			TreeView tree = new TreeView();
			tree.Bounds = new Rectangle(300, 10, 180, 300);
			form.Controls.Add(tree);
			FileListView files = new FileListView();
			files.View = View.Details;
			files.Bounds = new Rectangle(490, 10, 400, 300);
			form.Controls.Add(files);
			tree.AfterSelect += delegate(object sender, TreeViewEventArgs e)
			{
				// Only a node with no children yet is filled, so each folder is read once, on its
				// first selection.
				if (e.Node.Nodes.Count == 0)
				{
					ShellItem.FillTreeNode(e.Node, false);
				}
				// Each node's Tag must hold a ShellItem; anything else makes this cast throw.
				files.RootShellItem = (ShellItem)e.Node.Tag;
			};
			// The tree must have nodes after this call, since Nodes[0] is used right below.
			new ShellItem(folder).FillTreeView(tree);
			// A ListView filled before its form is shown loses its header row under Mono.
			form.Shown += delegate { tree.SelectedNode = tree.Nodes[0]; };
			tree.Nodes[0].Expand();

			string[] commands = { "Cut", "Copy", "Paste", "Delete", "Properties" };
			for (int i = 0; i < commands.Length; i++)
			{
				Button command = new Button();
				command.Text = commands[i];
				// Three buttons go in each row: for i = 4, x is 20 + 90 * 1 = 110 and y is 380 +
				// 30 * 1 = 410.
				command.Bounds = new Rectangle(20 + 90 * (i % 3), 380 + 30 * (i / 3), 85, 26);
				// The button's Text serves as the command name, so it must match a case in
				// RunCommand.
				command.Click += delegate(object sender, EventArgs e) { RunCommand(((Button)sender).Text, files); };
				form.Controls.Add(command);
			}
			files.MouseUp += delegate(object sender, MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Right && files.RootShellItem != null)
				{
					SHFOP.PopupContextMenu(files.Handle, SHFOP.GetIContextMenu(files.RootShellItem.ISHF, Selection(files)));
					// The list is given its own folder again after the menu closes, as RunCommand
					// does after each command.
					files.RootShellItem = files.RootShellItem;
				}
			};

			ShellView view = new ShellView();
			view.Bounds = new Rectangle(300, 320, 590, 310);
			view.ViewMode = Win32Flags.FOLDERVIEWMODE.FVM_DETAILS;
			form.Controls.Add(view);
			TextBox extension = new TextBox();
			extension.Bounds = new Rectangle(20, 320, 160, 24);
			extension.TextChanged += delegate { view.Extension = extension.Text; };
			form.Controls.Add(extension);
			ShellItem viewFolder = new ShellItem(folder);
			// This is set in Shown, like the tree selection, so it runs once the form is on
			// screen.
			form.Shown += delegate { view.CurrentFolder = viewFolder.ISHF; };

			Application.Run(form);
		}

		/// <summary>The selected items of the list as item ID lists relative to its folder.</summary>
		static IntPtr[] Selection(FileListView files)
		{
			// Cast unboxes each element as IntPtr; an element of another type throws
			// InvalidCastException.
			return files.GetSelectedItemRelativePIDLList().Cast<IntPtr>().ToArray();
		}

		/// <summary>Runs a context command on the selection; Paste goes into the list's folder.</summary>
		static void RunCommand(string command, FileListView files)
		{
			ShellItem root = files.RootShellItem;
			if (root == null)
			{
				// With no folder in the list there is nothing to act on, and the list is left
				// untouched.
				return;
			}
			try
			{
				switch (command)
				{
					case "Cut":
						SHFOP.CutShellItems(root.ISHF, Selection(files), false);
						break;
					case "Copy":
						SHFOP.CopyShellItems(root.ISHF, Selection(files), false);
						break;
					case "Paste":
						// Paste targets the list's folder itself, given as an item of its parent,
						// so the items land inside that folder whatever is selected.
						SHFOP.PasteShellItems(root.ISHFParent, new IntPtr[] { root.PIDL }, false);
						break;
					case "Delete":
						SHFOP.DeleteShellItems(root.ISHF, Selection(files), true);
						break;
					case "Properties":
						SHFOP.ShowPropertySheet(root.ISHF, Selection(files), false);
						break;
				}
			}
			catch (Exception e)
			{
				// Any failure is shown with the command as the caption, and the list is still
				// reset below.
				MessageBox.Show(e.Message, command);
			}
			files.RootShellItem = root;
		}
	}
}
