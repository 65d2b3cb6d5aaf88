/*
 * Hosts a shell folder view inside a WinForms user control: the control implements IShellBrowser
 * and ICommDlgBrowser2 so that a view created by CreateNewView can call back into it for its
 * window, control bars, state stream and item filtering. Setting CurrentFolder, or changing a
 * display option after a folder is set, rebuilds the view, and ReleaseView tears the old one down.
 * Each time a view is built, ShellViewWindow is attached to the view window, and WM_NOTIFY item
 * changes caught there are raised as OnItemChanged. Item queries go through a freshly obtained
 * IFolderView, released after each use, and return CIDAShellItems wrappers or ShellItem lists
 * built from them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Torridex.Win32Lib;
using Win32Structs = Torridex.Win32Lib.Win32Structs;
using Win32Flags = Torridex.Win32Lib.Win32Flags;
using IDataObject = Torridex.Win32Lib.IDataObject;

#endregion

namespace Torridex.Windows.Forms
{
	#region class ShellViewWindow

	/// <summary>
	/// リストビューコントロールを拡張するためのクラス。
	/// </summary>
	class ShellViewWindow : NativeWindow
	{
		/// <summary>
		/// Owning control whose ListViewWndProc sees every message first; the handle itself is
		/// assigned and released by CreateNewView and ReleaseView.
		/// </summary>
		private ShellView _view;

		#region Methods

		/// <summary>
		/// クラスのインスタンスを初期化する。
		/// </summary>
		public ShellViewWindow(ShellView view)
		{
			_view = view;
		}

		/// <summary>
		/// ウィンドウプロシージャ関数。
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// Stays false unless the hook asks to swallow the message; ShellView's own
			// ListViewWndProc never sets it, so every message still reaches the original window
			// procedure.
			bool stopOrg = false;
			
			if (_view != null)
				_view.ListViewWndProc(ref m, ref stopOrg);
			
			if (!stopOrg)
				base.WndProc(ref m);
		}

		#endregion
	}

	#endregion

	#region class ShellView

	/// <summary>
	/// <b>ShellView</b>コントロールは、シェルが提供しているエクスプローラリストビューのオートメーションを実現します。
	/// エクスプローラリストビューは、ファイルを種類ごとのアイコンにする機能など、多くの機能を提供します。
	/// <b>ShellView</b>コントロールは、IShellViewインタフェースを使って実装されています。
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>ShellView</b>コントロールが表示される前に、<see cref="CurrentFolder"/>プロパティに値を与えるのは、よいプログラミングの習慣です。
	/// ただしこの<b>CurrentFolder</b>プロパティに値を与えると、<b>ShellView</b>コントロールがすぐに表示を開始するので注意してください。
	/// </para>
	/// </remarks>
	public class ShellView : UserControl, IShellBrowser, ICommDlgBrowser, ICommDlgBrowser2
	{

		#region 定数

		/// <summary>
		/// 選択項目を表示順で取得する (SVGIO_SELECTION | SVGIO_FLAG_VIEWORDER)
		/// </summary>
		private const uint SVGIO_SELECTION_VIEWORDER = 0x80000001;

		/// <summary>
		/// 全項目を表示順で取得する (SVGIO_ALLVIEW | SVGIO_FLAG_VIEWORDER)
		/// </summary>
		private const uint SVGIO_ALLVIEW_VIEWORDER = 0x80000002;

		/// <summary>
		/// アイテムにフォーカスを当てる (SVSI_FOCUSED)
		/// </summary>
		private const uint SVSI_FOCUSED = 0x10;

		/// <summary>
		/// 矢印キー・タブ・文字入力を受け取る (DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_WANTCHARS)
		/// </summary>
		private const int DLGC_WANTKEYS = 0x83;

		#endregion

		#region 変数

		/// <summary>
		/// Dispose重複防止用
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// カレントのViewのハンドル
		/// </summary>
		private IntPtr hwndView = IntPtr.Zero;

		/// <summary>
		/// <b>IShellBrowser</b>インタフェースポインタ。
		/// </summary>
		private IShellBrowser shellBrowserObj;

		/// <summary>
		/// シェルビューアイテムのビューオブジェクト。
		/// </summary>
		private IShellView shellViewObj;

		/// <summary>
		/// ビューの状態を保存するストリーム
		/// </summary>
		private IStream streamViewState;
				
		/// <summary>
		/// SubClass用
		/// </summary>
		private ShellViewWindow lvw;

		/// <summary>
		/// シェルのビューで表示する拡張子名
		/// </summary>
		private string[] arrExts;
		
		/// <summary>
		/// <b>CurrentFolder</b>プロパティに格納される Shell Item。
		/// </summary>
		private IShellFolder pCurrentFolder;

		/// <summary>
		/// ViewのControlBar
		/// </summary>
		private ToolBar toolBar;
		
		/// <summary>
		/// ViewのStatusBar
		/// </summary>
		private StatusBar statusBar;
			
		/// <summary>
		/// ShellItemsに入っているShellItem
		/// </summary>
		private CIDAShellItems shellItemArray;
		
		/// <summary>
		/// SelectedShellItemsに入っているShellItem
		/// </summary>
		private CIDAShellItems selectedItems;
			
		/// <summary>
		/// 読み込んだShellItem情報（動的に変わる）
		/// </summary>
		private List<ShellItem> itemList = null;

		/// <summary>
		/// ShellViewDefaultCommandイベントのデリゲート
		/// </summary>
		private OnShellViewDefaultCommand shellViewDefaultCommand;

		/// <summary>
		/// ItemChangedイベントのデリゲート
		/// </summary>
		private ItemChangedEventHandler itemChanged;

		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.Container components = null;

		#endregion

		#region ListView Hack Function

		/// <summary>
		/// ListViewコントロールのフックプロシージャ
		/// </summary>
		protected internal virtual void ListViewWndProc(ref Message m, ref bool stopOrg)
		{
			// Runs on the view window that CreateNewView subclassed, so this sees the
			// notifications the view's child list control sends to its parent.
			switch (m.Msg) {
				case 0x4E:		// WM_NOTIFY
					// WM_NOTIFY の場合、通知メッセージを調べる
					Win32Structs.NMHDR nm = (Win32Structs.NMHDR)m.GetLParam(typeof(Win32Structs.NMHDR));
					switch (nm.code) {
						// LVN_ITEMCHANGED
						case unchecked((uint)Win32Flags.ListViewNotifications.LVN_ITEMCHANGED):
							// Re-read the same lParam as the larger NMLISTVIEW, which starts with
							// the NMHDR already read, to get the item index and its new state
							// bits.
							Win32Structs.NMLISTVIEW nmListView = (Win32Structs.NMLISTVIEW) m.GetLParam(typeof(Win32Structs.NMLISTVIEW));
							// 選択アイテムが変更されたことを通知するイベントを飛ばす
							OnItemChanged_CallEvent(nmListView.iItem, nmListView.uNewState);
							break;
					}
					break;
			}
		}

		#endregion

		#region Win32 APIWrapper function

		/// <summary>
		/// shellviewがIFolderViewをサポートしているか返す
		/// </summary>
		/// <returns></returns>
		public Torridex.Win32Lib.IFolderView GetIFolderView()
		{
			// Returns null when no view exists, when the view lacks IFolderView, or when the query
			// throws; every caller checks for null and releases a non-null result itself.
			IFolderView pfv = null;
			if (shellViewObj != null) {
				try {
					// IShellView -> IFolderView
					IntPtr ppv;
					if (Win32Utility.InterfaceSupports(shellViewObj, ShellGUIDs.IID_IFolderView, out ppv)) {
						pfv = ShellFunctions.GetFolderView(ppv);
					}
				}
				catch {
				}
			}

			return pfv;
		}

		#endregion

		#region property/method

		/// <summary>
		/// 選択対象となるシェルアイテムを絞る条件となる拡張子名。
		/// すべて表示するには空の文字列（""）を格納します。
		/// </summary>
		[Category("表示")]
		[Description("表示対象となるファイルの拡張子を指定する。';'で区切って複数指定可能。")]
		[DefaultValue("")]
		public string Extension
		{
			set
			{
				if (value != extension) {
					// The value is normalised to upper case so IncludeObject can compare it with
					// an upper-cased file extension; for example " txt;.CSV " becomes "TXT;.CSV".
					extension = value.Trim().ToUpper();
					// Continuing the example, the split yields "TXT" and ".CSV"; the loop below
					// turns them into ".TXT" and ".CSV", the form Path.GetExtension returns.
					arrExts = extension.Split(new char[] { ';' });
					if (arrExts != null) {
						try {
							// 省略値（ピリオド）補完
							for (int index = 0, length = arrExts.Length; index < length; index++) {
								string ext = arrExts[index];
								if (ext.IndexOf('.') != 0) {
									arrExts[index] = "." + ext;
								}
							}
							// Refreshing makes the existing view reload its items, so the new
							// filter is applied through IncludeObject without rebuilding the view.
							if (shellViewObj != null) {
								shellViewObj.Refresh();
							}
						}
						catch (Exception ex) {
							// エラー
							MessageBox.Show(this.Parent, ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
				}
			}
			get { return extension; }
		}
		private string extension = "";

		/// <summary>
		/// <b>CurrentFolder</b>プロパティは、Shellview コントロールに 'ルートとなる' フォルダを表します。
		/// 設定することで、その新しいフォルダを表示できます。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IShellFolder CurrentFolder
		{
			set {
				// A null folder is ignored and leaves the current view as it is.
				if (value == null)
					return;

				// The field is stored before the view is built, so it keeps the new folder even if
				// CreateNewView throws and the error is only shown in a message box.
				pCurrentFolder = value;

				try {
					CreateNewView(false);
				}
				catch (Exception ex) {
					// エラー
					MessageBox.Show(this.Parent, ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			get { return pCurrentFolder; }
		}

		/// <summary>
		/// どの様にアイテムを見せるかを指定するプロパティ
		/// </summary>
		public Win32Flags.FOLDERVIEWMODE ViewMode {
			get { return viewMode; }
			set {
				if (value != viewMode) {
					viewMode = value;
					// The view mode only goes into FOLDERSETTINGS when a view is created, hence a
					// full rebuild here, as for FolderFlags.
					CreateNewView(true);
				}
			}
		}
		private Win32Flags.FOLDERVIEWMODE viewMode = Win32Flags.FOLDERVIEWMODE.FVM_FIRST;

		/// <summary>
		/// フォルダのスタイルを決定するフラグ
		/// </summary>
		[Browsable(false)]
		public Win32Flags.FOLDERFLAGS FolderFlags {
			set {
				if (value != folderFlags) {
					folderFlags = value;
					// The flags are read into FOLDERSETTINGS only when CreateNewView builds a
					// view, so a change takes effect only through a rebuild.
					CreateNewView(true);
				}
			}
			get { return folderFlags; }
		}
		private Win32Flags.FOLDERFLAGS folderFlags = Win32Flags.FOLDERFLAGS.FWF_SNAPTOGRID;

		/// <summary>
		/// コントロールバーとして使う、<b>ToolBar</b>コントロールへの参照を取得、取得、または設定します。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToolBar ToolBar {
			set {
				if (value != toolBar) {
					toolBar = value;
					// Rebuilding lets the new view fetch the toolbar handle through
					// GetControlWindow.
					CreateNewView(false);
				}
			}
			get { return toolBar; }
		}

		/// <summary>
		/// ステータスバー内に表示するコントロールへの参照を取得、または設定します。
		/// </summary>
		public StatusBar StatusBar {
			set {
				if (value != statusBar) {
					statusBar = value;
					// Rebuilding lets the new view fetch the status bar handle through
					// GetControlWindow.
					CreateNewView(false);
				}
			}
			get { return statusBar; }
		}

		/// <summary>
		/// インデックス付けされた階層の先頭の名前空間アイテムオブジェクトを取得します。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public CIDAShellItems ShellItems {
			get {
				if (shellItemArray != null) {
					// Each read disposes the wrapper handed out by the previous read, so callers
					// must not keep a returned collection past the next read of this property or
					// the indexer.
					shellItemArray.Dispose();
				}
				shellItemArray = GetIDLs();
				return shellItemArray;
			}
		}

		/// <summary>
		/// 選択されたシェルアイテムオブジェクトを含んでいるコレクションを取得します。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public CIDAShellItems SelectedShellItems {
			get {
				if (selectedItems != null) {
					selectedItems.Dispose();
				}
				// As with ShellItems, the previous selection wrapper is disposed here, so only the
				// latest result is valid.
				selectedItems = GetSelectedIDLs();
				return selectedItems;
			}
		}

		/// <summary>
		/// 選択されたシェルアイテムの名前のリスト
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public List<string> SelectedNames {
			get {
				List<string> retList = new List<string>();
				if (SelectedShellItems != null) {
					// The selection wrapper is addressed from 1 through Count inclusive; reading
					// SelectedShellItems above refreshed the selectedItems field this loop uses.
					for (int i = 1; i <= selectedItems.Count; i++) {
						IntPtr ptrPIDLFQ = selectedItems.GetFqPIDL(i);
						ShellItem si = new ShellItem(ptrPIDLFQ);
						try {
							retList.Add(si.Path);
						}
						finally {
							// Each ShellItem is disposed as soon as its path is read, so the list
							// holds plain strings only.
							si.Dispose();
						}
					}
				}
				return retList;
			}
		}

		/// <summary>
		/// 選択されたシェルアイテムのFQPIDLのリスト
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public List<IntPtr> SelectedFqPIDLs {
			get {
				List<IntPtr> retList = new List<IntPtr>();
				if (SelectedShellItems != null) {
					for (int i = 1; i <= selectedItems.Count; i++) {
						try {
							// An entry whose lookup throws is skipped, so the list can be shorter
							// than Count.
							retList.Add(selectedItems.GetFqPIDL(i));
						}
						catch {
						}
					}
				}
				return retList;
			}
		}

		/// <summary>
		/// フォーカスされているアイテムのインデックスを取得します。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FocusedItemIndex
		{
			get {
				// Stays -1 when there is no folder view or the call throws.
				int sIndex = -1;
				IFolderView iFV = GetIFolderView();
				if (iFV != null) {
					try {
						iFV.GetFocusedItem(out sIndex);
					}
					catch {
					}
					finally {
						ShellFunctions.ReleaseComObject(iFV);
					}
				}
				return sIndex;
			}
			set {
				// A fresh IFolderView is fetched per access and released in finally, as in every
				// member that uses one.
				IFolderView iFV = GetIFolderView();
				if (iFV != null) {
					try {
						// SVSI_FOCUSED(0x10)
						iFV.SelectItem(value, SVSI_FOCUSED);
					}
					catch {
					}
					finally {
						ShellFunctions.ReleaseComObject(iFV);
					}
				}
			}
		}

		/// <summary>
		/// 指定したインデックスにある項目クラスを取得する。
		/// </summary>
		public ShellItem this[int index] {
			get {
				ShellItem shitem = null;
				IFolderView iFV = GetIFolderView();
				if (iFV != null) {
					try {
						// IFolderView -> IDataObject -> CIDAShellItems
						// ShellItems
						if (shellItemArray != null) {
							// The indexer also replaces the shared wrapper behind ShellItems, so a
							// collection returned earlier by that property is disposed by this
							// call.
							shellItemArray.Dispose();
						}
						// SVGIO_ALLVIEW | SVGIO_FLAG_VIEWORDER (0x80000002)
						IntPtr ptrDataObj = IntPtr.Zero;
						// The item list is taken in view order, so the index given here follows
						// the on-screen order.
						iFV.Items(SVGIO_ALLVIEW_VIEWORDER, ref ShellGUIDs.IID_IDataObject, ref ptrDataObj);
						if (ptrDataObj != IntPtr.Zero) {
							IDataObject shDataObj = (IDataObject)Marshal.GetObjectForIUnknown(ptrDataObj);
							// 作成
							shellItemArray = new CIDAShellItems(shDataObj);
							// shitem配列初期化
							IntPtr fqPIDL = shellItemArray.GetFqPIDL(index + 1);
							shitem = new ShellItem(fqPIDL);
						}
					}
					catch {
					}
					finally {
						ShellFunctions.ReleaseComObject(iFV);
					}
				}
				// Null when there is no folder view, no data object, or any step throws.
				return shitem;
			}
		}

		/// <summary>
		/// ShellViewのウィンドウ・ハンドルを設定・取得する。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[ReadOnly(true)]
		public IntPtr ShellViewWnd {
			get { return hwndView; }
		}

		/// <summary>
		/// 現在表示しているシェルビューアイテムを取得する変数
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public IShellView IShellViewObj {
			get { return shellViewObj; }
		}

		/// <summary>
		/// 表示項目数を取得。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[ReadOnly(true)]
		public int ItemCount {
			// ALLViewを取る
			get { return GetItemCount(SVGIO_ALLVIEW_VIEWORDER); }
		}

		/// <summary>
		/// 選択されている表示項目数を取得。
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectedItemCount {
			// 選択項目のみ取る
			get { return GetItemCount(SVGIO_SELECTION_VIEWORDER); }
		}

		/// <summary>
		/// TreeView用のウインドウ・ハンドルを取得・設定する。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IntPtr TreeViewHandle {
			get { return hwndTreeView; }
			set {
				if (hwndTreeView != value) {
					hwndTreeView = value;
					// Rebuilding lets the new view fetch this handle through GetControlWindow with
					// FCW_TREE.
					CreateNewView(false);
				}
			}
		}
		private IntPtr hwndTreeView = IntPtr.Zero;

		/// <summary>
		/// Every read disposes the ShellItems of the previous list and builds a new one, so items
		/// from an earlier read must not be used afterwards; wrapper positions 0 through Count
		/// inclusive are read, giving Count + 1 entries.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public List<ShellItem> ShellItemList {
			get {
				// 初期化
				DisposeItemList();
				itemList = new List<ShellItem>();
				// ShellItemsから取る
				if (ShellItems != null) {
					int count = shellItemArray.Count;
					// Position 0 is included here, unlike the 1-based loops over the selection, so
					// list position p matches wrapper position p.
					for (int i = 0; i <= count; i++) {
						IntPtr ptrFqPIDL = shellItemArray.GetFqPIDL(i);
						itemList.Add(new ShellItem(ptrFqPIDL));
					}
				}
				return itemList;
			}
		}

		/// <summary>
		/// 選択されたファイルの名前のリストを取得。
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<string> SelectedDisplayNames {
			get {
				List<string> retList = new List<string>();
				if (SelectedShellItems != null) {
					for (int i = 1; i <= selectedItems.Count; i++) {
						IntPtr ptrPIDLFQ = selectedItems.GetFqPIDL(i);
						ShellItem si = new ShellItem(ptrPIDLFQ);
						try {
							retList.Add(si.DisplayName);
						}
						finally {
							si.Dispose();
						}
					}
				}
				return retList;
			}
		}

		/// <summary>
		/// 全ファイルのパスを取得。
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public System.Collections.Generic.List<string> ItemPathList {
			get {
				List<string> retList = new List<string>();
				if (ShellItems != null) {
					int count = shellItemArray.Count;
					// Same 0 through Count range as ShellItemList, so this list has one more entry
					// than the wrapper's Count.
					for (int i = 0; i <= count; i++) {
						IntPtr ptrFqPIDL = shellItemArray.GetFqPIDL(i);
						// The using block disposes each ShellItem right after its path is read.
						using (ShellItem si = new ShellItem(ptrFqPIDL)) {
							retList.Add(si.Path);
						}
					}
				}
				return retList;
			}
		}

		/// <summary>
		/// 全ファイルの名前リストを取得。
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<string> ItemDisplayNameList {
			get {
				List<string> retList = new List<string>();
				if (ShellItems != null) {
					int count = shellItemArray.Count;
					for (int i = 0; i <= count; i++) {
						IntPtr ptrFqPIDL = shellItemArray.GetFqPIDL(i);
						using (ShellItem si = new ShellItem(ptrFqPIDL)) {
							retList.Add(si.DisplayName);
						}
					}
				}
				return retList;
			}
		}
		
		#endregion
		
		#region private function

		/// <summary>
		/// 指定したSVGIOで取ったときの IDataObject からShellItems を作る関数
		/// </summary>
		public List<ShellItem> GetShellItemList(uint svgioVal)
		{
			// The caller owns the returned ShellItems and must dispose them; the list is empty
			// when there is no folder view or a step throws.
			List<ShellItem> shlitems = new List<ShellItem>();

			IFolderView iFV = GetIFolderView();
			if (iFV != null) {
				try {
					// IFolderView -> IDataObject -> CIDAShellItems
					IntPtr ptrDataObj = IntPtr.Zero;
					CIDAShellItems cidaSelection;
					iFV.Items(svgioVal, ref ShellGUIDs.IID_IDataObject, ref ptrDataObj);
					if (ptrDataObj != IntPtr.Zero) {
						IDataObject dataObj = (IDataObject)Marshal.GetObjectForIUnknown(ptrDataObj);
						cidaSelection = new CIDAShellItems(dataObj);
						try {
							int count = cidaSelection.Count;
							// Positions 0 through Count inclusive, so a successful call returns
							// Count + 1 items.
							for (int i = 0; i <= count; i++) {
								IntPtr ptrFqPIDL = cidaSelection.GetFqPIDL(i);
								shlitems.Add(new ShellItem(ptrFqPIDL));
							}
						}
						finally {
							// The wrapper is disposed here, while the ShellItems built from its
							// entries are handed to the caller.
							cidaSelection.Dispose();
						}
					}
				}
				catch {
				}
				finally {
					ShellFunctions.ReleaseComObject(iFV);
				}
			}

			return shlitems;
		}

		/// <summary>
		/// シェルアイテム数を取得
		/// </summary>
		/// <param name="svgioVal">選択項目に対するフィルタ</param>
		/// <returns>0で開始する一致した項目の数</returns>
		public int GetItemCount(uint svgioVal)
		{
			// Stays 0 when there is no folder view or the call throws, so 0 does not tell an empty
			// view from a failure.
			int intItemCount = 0;

			IFolderView iFV = GetIFolderView();
			if (iFV != null) {
				try {
					iFV.ItemCount(svgioVal, out intItemCount);
				}
				catch {
				}
				finally {
					ShellFunctions.ReleaseComObject(iFV);
				}
			}

			return intItemCount;
		}

		/// <summary>
		/// アイテムの状態を変更する。
		/// </summary>
		/// <param name="itemIndex">アイテムのインデックス</param>
		/// <param name="selectionType">変更後の状態</param>
		public bool ApplySelectionType(int itemIndex, Win32Flags.SVSIF selectionType)
		{
			bool ret = false;
			IFolderView iFV = GetIFolderView();
			if (iFV != null) {
				try {
					iFV.SelectItem(itemIndex, (uint)selectionType);
					// Set only after SelectItem returns without throwing, so false covers both a
					// missing folder view and a failed call.
					ret = true;
				}
				catch {
				}
				finally {
					ShellFunctions.ReleaseComObject(iFV);
				}
			}
			return ret;
		}

		/// <summary>
		/// FQPIDLを渡すとshelllitems配列のインデックス番号を返す（みつからなかったら-1）
		/// </summary>
		public int GetIndexFromFqPIDL(IntPtr pidlFq)
		{
			int intIdxFromPIDL = -1;
			// Each read of ShellItemList rebuilds itemList, so the search below works on the list
			// built by the second read in this condition.
			if (ShellItemList != null && ShellItemList.Count > 0) {
				// itemから調べる
				ShellItem si = new ShellItem(ItemIDListManager.Copy(pidlFq));
				// Items are matched by display name, so when two items share a name the first in
				// view order wins.
				string strName = si.DisplayName;
				si.Dispose();
				int count = itemList.Count;
				for (int i = 0; i < count; i++) {
					if (strName == itemList[i].DisplayName) {
						intIdxFromPIDL = i;
						break;
					}
				}
			}
			return intIdxFromPIDL;
		}

		/// <summary>
		/// Item名からitemListのインデックスを調べる
		/// </summary>
		public int GetIndexFromDisplayName(string displayName)
		{
			int intIdxFromItemName = -1;
			// As above, the condition reads ShellItemList twice and the loop uses the itemList
			// left by the second read.
			if (ShellItemList != null && ShellItemList.Count > 0) {
				// itemから調べる
				int count = itemList.Count;
				for (int i = 0; i < count; i++) {
					if (displayName == itemList[i].DisplayName) {
						intIdxFromItemName = i;
						break;
					}
				}
			}
			return intIdxFromItemName;
		}

		/// <summary>
		/// Item名からitemShitem配列の子アイテム限定で探す
		/// </summary>
		public int GetChildIndexFromDisplayName(string displayName)
		{
			// The result counts from list position 1: a match at position 3 returns 2, and a match
			// at position 0 also returns -1, the same as no match.
			int intChildIdxFromItemName = GetIndexFromDisplayName(displayName);
			if (intChildIdxFromItemName != -1) {
				// ひとつインデックスを減らす
				return intChildIdxFromItemName - 1;
			}
			return intChildIdxFromItemName;
		}

		/// <summary>
		/// FQPIDLからitemShitem配列の子アイテム限定で探す
		/// </summary>
		public int GetChildIndexFromFqPIDL(IntPtr pidlFq)
		{
			// The same minus-one shift as GetChildIndexFromDisplayName, applied to the position
			// found by PIDL.
			int intChildIdxFromPIDL = GetIndexFromFqPIDL(pidlFq);
			if (intChildIdxFromPIDL != -1) {
				// ひとつインデックスを減らす
				return intChildIdxFromPIDL - 1;
			}
			return intChildIdxFromPIDL;
		}

		#endregion

		#region ShellViewイベント ハンドラ／デリゲート

		/// <summary>
		/// ShellViewDefaultCommandイベント デリゲート
		/// </summary>
		public event OnShellViewDefaultCommand ShellViewDefaultCommand
		{
			add {
				// Handlers are kept in a private delegate field so OnDefaultCommand can test it
				// for null and call it directly.
				shellViewDefaultCommand += value;
			}
			remove {
				shellViewDefaultCommand -= value;
			}
		}

		/// <summary>
		/// OnItemChangedイベント 
		/// </summary>
		public event ItemChangedEventHandler OnItemChanged
		{
			add {
				// OnItemChanged_CallEvent reads this field, so handlers run on the thread that
				// handles the view window's messages.
				itemChanged += value;
			}
			remove {
				itemChanged -= value;
			}
		}
			
		#endregion

		#region Overrided

		/// <summary>
		/// OnSizeChanged 内表示リサイズ用
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// リサイズ
			if (hwndView != IntPtr.Zero)
				Win32Api.SetWindowPos(hwndView, IntPtr.Zero, 0, 0, Width, Height, 0x0014);

			// 基本クラスのOnSizeChanged
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// 矢印キー・タブ・文字入力を受け取るように細工
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// WM_GETDLGCODE is answered by the base class first; the extra bits are ORed into its
			// result so the dialog manager passes arrow keys, Tab and characters to the view
			// instead of using them for navigation.
			base.WndProc(ref m);
			// WM_GETDLGCODE
			if (m.Msg == 0x0087)
				m.Result = new IntPtr(DLGC_WANTKEYS | m.Result.ToInt32());
		}

		/// <summary>
		/// ビューの表示を更新する。
		/// </summary>
		public override void Refresh()
		{
			// Does nothing before a view exists; the base control refresh is not invoked.
			if (shellViewObj != null)
				shellViewObj.Refresh();
		}
		
		#endregion

		#region UserControl/Component実装

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ShellView()
		{
			// Required designer variable
			InitializeComponent();
			
			//////////////////////////////////////////////
			// IShellBrowser Instance化
			//////////////////////////////////////////////
			IntPtr pShellBrowser = Marshal.GetComInterfaceForObject(this, typeof(IShellBrowser));
			// GetComInterfaceForObject added a reference to the pointer; once the object is held
			// in shellBrowserObj that reference is released here.
			shellBrowserObj = (IShellBrowser)Marshal.GetObjectForIUnknown(pShellBrowser);
			Marshal.Release(pShellBrowser);

			//////////////////////////////////////////////
			// subclass
			//////////////////////////////////////////////
			lvw = new ShellViewWindow(this);
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~ShellView()
		{
			// 破棄の予約
			Dispose(false);
		}

		/// <summary>
		/// 後始末を行います。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// 重複防止
			if (!disposed) {
				// Other managed components are disposed only on an explicit Dispose; the COM and
				// item cleanup below runs on the finalizer path too.
				if (disposing) {
					if (components != null)
						components.Dispose();
				}

				// ShellItemsのゴミ掃除
				if (shellItemArray != null) {
					// Wrappers and items are disposed before the view is released.
					shellItemArray.Dispose();
				}
				if (selectedItems != null) {
					selectedItems.Dispose();
				}
				DisposeItemList();
				
				// Viewをリリース
				ReleaseView();
			}
			// Set after cleanup so a second Dispose skips it; base.Dispose still runs on every
			// call.
			disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		#endregion

		#region IShellBrowser メンバ

		// 注意！
		// 下記の各メソッドで、IShellViewインタフェースを呼んではならない。
		// 呼ぶとデッドロックするおそれがある。これらのメソッドは、
		// すべてIShellView経由で呼ばれるからね。

		// Control Bar として使うツールバーを設定する
		uint IShellBrowser.SetToolbarItems(IntPtr ptrButtons, uint nButtons, uint uFlags)
		{
			// The browser methods return 0 (S_OK) to report success to the view while doing
			// nothing.
			return 0;
		}
		
		// 標準メニューのハンドルを設定する
		uint IShellBrowser.SetMenuSB(IntPtr hwndMenu, IntPtr hmenu, IntPtr hwndApplication)
		{
			return 0;
		}

		// 別のフォルダへの移動要求（何もしない）
		uint IShellBrowser.BrowseObject(IntPtr pidl, uint wFlags)
		{
			return 0;
		}
		
		// アクセラレータの処理
		uint IShellBrowser.TranslateAcceleratorSB(ref Message pmsg, ushort wID)
		{
			return 0;
		}
		
		// Status Barにテキストを表示する
		uint IShellBrowser.SetStatusTextSB(IntPtr ptrStrStatusText)
		{
			return 0;
		}
		
		// Viewのウインドウハンドルを返す
		uint IShellBrowser.GetWindow(out IntPtr hWnd)
		{
			// The control's own window is reported as the browser window that hosts the view.
			hWnd = this.Handle;
			return 0;
		}
		
		// コンテキストヘルプ表示
		uint IShellBrowser.ContextSensitiveHelp(bool fEnterMode)
		{
			return 0;
		}
		
		// IShellView 未実装
		uint IShellBrowser.SendControlMsg(uint id, uint uMsg, uint wParam, uint lParam, ref IntPtr pret)
		{
			return 0;
		}
		
		// IShellView がビューの状態を記録するために呼ぶ
		uint IShellBrowser.GetViewStateStream(uint grfMode, out IStream ppStrm)
		{
			// ビューの状態(ShellViewなので自分の設定する)
			ppStrm = streamViewState;
			// Hands the view the stream CreateNewView last created; it is null until a view has
			// been built.
			return 0;
		}
		
		// IShellViewがビューがアクティブになると呼ぶ
		uint IShellBrowser.OnViewWindowActive(ref IShellView pshv)
		{
			return 0;
		}
		
		// ToolbarとStatusbarのウインドウハンドルを返す
		uint IShellBrowser.GetControlWindow(uint id, out IntPtr phwnd)
		{
			// 初期化
			phwnd = new IntPtr();

			// Unknown ids, or a bar that is not set, leave the handle zero while still returning
			// S_OK.
			switch (id) {
				case WinConstants.FCW_STATUS:
					if (statusBar != null)
						phwnd = statusBar.Handle;
					break;
				case WinConstants.FCW_TOOLBAR:
					if (toolBar != null)
						phwnd = toolBar.Handle;
					break;
				case WinConstants.FCW_TREE:
					if (hwndTreeView != IntPtr.Zero)
						phwnd = hwndTreeView;
					break;
			}

			return 0;
		}
		
		// ※使用していない
		// Main Menu に IShellBrowser メニューのグループを挿入
		uint IShellBrowser.InsertMenusSB(IntPtr hmenuShared, out IntPtr mbWidths)
		{
			// 初期化
			mbWidths = new IntPtr();
			return 0;
		}
		
		// ※使用していない
		// メニューグループを削除する
		uint IShellBrowser.RemoveMenusSB(IntPtr hmenuShared)
		{
			return 0;
		}
		
		// 最上位の Frame の EnableModelessSB を呼び出す
		uint IShellBrowser.EnableModelessSB(bool fEnable)
		{
			return 0;
		}
		
		uint IShellBrowser.QueryActiveShellView(ref IShellView IV)
		{
			// Returns the current view, or null between ReleaseView and the next successful
			// CreateNewView.
			IV = shellViewObj;
			return 0;
		}
		
		#endregion

		#region ICommDlgBrowser メンバ

		// Microsoft Common File Dialog がビューにアイテムを追加しようとするたびに呼ばれる
		public uint IncludeObject(IShellView ppshv, IntPtr pidl)
		{
			// SFGAO 属性を取得する
			IntPtr[] aPidl = new IntPtr[1];
			aPidl[0] = pidl;
			// These bits form the request mask; GetAttributes returns which of them the item
			// actually has.
			Win32Flags.SFGAO sfgaoRetVal = Win32Flags.SFGAO.SFGAO_HIDDEN | Win32Flags.SFGAO.SFGAO_FOLDER | Win32Flags.SFGAO.SFGAO_FILESYSTEM;
			// Returning 0 (S_OK) includes the item and 1 (S_FALSE) excludes it; hidden items are
			// always excluded, and with no extension filter everything else is included.
			sfgaoRetVal = (Win32Flags.SFGAO)ItemIDListManager.GetAttributes(pCurrentFolder, aPidl, (uint)sfgaoRetVal);

			// 属性
			if ((sfgaoRetVal & Win32Flags.SFGAO.SFGAO_HIDDEN) != 0)
				return 1;
			else if (extension == "")
				return 0;

			// ファイルごとの判定
			if ((sfgaoRetVal & Win32Flags.SFGAO.SFGAO_FILESYSTEM) == Win32Flags.SFGAO.SFGAO_FILESYSTEM) {
				if ((sfgaoRetVal & Win32Flags.SFGAO.SFGAO_FOLDER) == Win32Flags.SFGAO.SFGAO_FOLDER) {
					// Only file system items that are not folders reach the extension test below,
					// which depends on arrExts having been filled by the Extension setter.
					return 0;   // ディレクトリなら常に許可
				}
				else {
					// ファイル名の取得: the parsing name keeps the extension even where the
					// shell hides known extensions from display names.
					string name = ItemIDListManager.GetName(pCurrentFolder, pidl, (uint)(Win32Flags.SHGDN.SHGDN_INFOLDER | Win32Flags.SHGDN.SHGDN_FORPARSING));
					// 空の項目
					if (name == "")
						return 1;
					
					// 拡張子を抽出する
					string ext = Path.GetExtension(name).ToUpper();

					// 拡張子が一致するか調べる
					foreach (string strExt in arrExts) {
						// Example: "report.txt" gives ".TXT", which matches the entry ".TXT" made
						// from a filter of "txt"; a name without an extension gives "" and is
						// rejected unless an entry is empty.
						if (ext == strExt) {
							// マッチする拡張子名が見つかったのでファイルを許可する
							return 0;
						}
					}
					// マッチするものがなかったので拒否する
					return 1;
				}
			}
			else {
				// ファイルシステムでないものは常に許可する
				return 0;
			}
		}

		// 状態変化の際に呼ばれる
		public uint OnStateChange(IShellView ppshv, uint Change)
		{
			return 0;
		}
		#endregion

		#region ICommDlgBrowser2 メンバ

		/// <summary>
		/// ユーザが選択項目を更新するたびに呼ばれる
		/// </summary>
		/// <param name="ppshv">IShellView</param>
		/// <returns>S_OK (ユーザにIShellViewの状態更新を通知した)
		///          E_NOTIMPL (ユーザが選択項目を更新することを無視した。)
		///          E_FAIL (IShellViewの状態更新で例外のような異常が発生した)</returns>
		public uint OnDefaultCommand(IShellView ppshv)
		{
			// ダブルクリック
			if (shellViewObj != null) {
				// With no view or no subscriber, 1 is returned straight away.
				if (shellViewDefaultCommand != null) {
					try {
						//選択されたシェルアイテムを取得
						ShellViewDefCmdArgs args = new ShellViewDefCmdArgs();
						// The handler gets a fresh selection wrapper that is disposed in the
						// finally below, so handlers must copy anything they need before
						// returning.
						args.shellItems = GetSelectedIDLs();
						if (args.shellItems != null) {
							try {
								// Handlers clear doDefaultAction to report the command as handled,
								// which returns 0 (S_OK); otherwise 1 (S_FALSE) is returned,
								// leaving the default action to the view.
								args.doDefaultAction = true;
								shellViewDefaultCommand(this, args);
								if (!args.doDefaultAction) {
									return 0;
								}
							}
							finally {
								// リソース解放
								args.shellItems.Dispose();
							}
						}
					}
					catch (Exception ex) {
						// A failure in the handler or in getting the selection is shown to the
						// user and falls through to returning 1.
						MessageBox.Show(ex.Message);
					}
				}
			}
			return 1;
		}

		/// <summary>
		/// ユーザが選択項目を更新するたびに呼ばれる
		/// </summary>
		public uint Notify(IShellView ppshv, uint dwNotifyType)
		{
			// Context menu start and end are both received and ignored; every notification returns
			// S_OK.
			switch (dwNotifyType) {
				case ((int)Win32Flags.CDB2N.CDB2N_CONTEXTMENU_DONE):
					break;
				case ((int)Win32Flags.CDB2N.CDB2N_CONTEXTMENU_START):
					break;
			}
			return 0;
		}

		// Microsoft Common File Dialog がデフォルトコマンド文字列を取得しようとすると呼ばれる
		public uint GetDefaultMenuText(IShellView ppshv, ref string pszText, ref int cchMax)
		{
			// Returning 1 (S_FALSE) leaves the view to use its own default menu text.
			return 1;
		}

		// ビューの表示フラグを取得しようとする都度、呼び出される
		public uint GetViewFlags(out uint pdwFlags)
		{
			pdwFlags = 1;	// CDB2GVF_SHOWALLFILES
			return 0;
		}

		#endregion

		/// <summary>
		/// 新しいViewを作る
		/// </summary>
		private void CreateNewView(bool bReset)
		{
			// Without a folder there is nothing to show, so property setters that call this before
			// CurrentFolder is set do nothing.
			if (pCurrentFolder == null)
				return;

			//////////////////////////////////////////////
			// ViewのCreate
			//////////////////////////////////////////////
			IShellView oView = ItemIDListManager.CreateViewObject(this.Handle, pCurrentFolder);
			try {
				//////////////////////////////////////////////
				// IShellView Attributes
				//////////////////////////////////////////////
				Win32Structs.FOLDERSETTINGS fSettings = new Win32Structs.FOLDERSETTINGS();
				// The current ViewMode and FolderFlags values are copied into the settings here,
				// which is why changing either one needs a rebuild.
				fSettings.ViewMode = (uint)viewMode;
				fSettings.fFlags =  (uint)folderFlags;
				
				//////////////////////////////////////////////
				// ViewのStreamを作成
				//////////////////////////////////////////////
				IntPtr memBlock = Marshal.AllocHGlobal(0);
				// A new state stream replaces the previous one on every rebuild; with
				// fDeleteOnRelease true, the HGLOBAL memory is freed when the stream is released.
				Win32Api.CreateStreamOnHGlobal(memBlock, true, out streamViewState);
				
				//////////////////////////////////////////////
				// Gerenateリソースを作る
				//////////////////////////////////////////////
				Win32Structs.RECT rc = new Win32Structs.RECT(this.ClientRectangle);
				// hwndView receives the new window's handle; the view window fills the client area
				// and calls back into this control through shellBrowserObj.
				oView.CreateViewWindow(null, ref fSettings, shellBrowserObj, ref rc, ref hwndView);
				
				//////////////////////////////////////////////
				// 古いビューをリリースする
				//////////////////////////////////////////////
				ReleaseView();
			}
			catch (Exception ex) {
				// On any failure the new view is released and the exception is thrown again; if
				// the failure came before ReleaseView, the old view stays in place.
				ShellFunctions.ReleaseComObject(oView);
				throw ex;
			}

			// The new view becomes current only after the old one is released, so the subclass
			// below attaches to the new window.
			shellViewObj = oView;
			//////////////////////////////////////////////
			// ListViewのサブクラス宣言を作る
			//////////////////////////////////////////////
			lvw.AssignHandle(hwndView);
			
			//////////////////////////////////////////////
			// ビューをアクティベートしてできあがり
			//////////////////////////////////////////////
			// SVUIA_ACTIVATE_NOFOCUS
			shellViewObj.UIActivate(Win32Flags.SVUIA_STATUS.SVUIA_ACTIVATE_NOFOCUS);
		}
		
		/// <summary>
		/// ビューをリリースする
		/// </summary>
		private void ReleaseView()
		{
			// Order matters: the subclass comes off the window before it is destroyed, and the
			// view is deactivated before its window is destroyed and the COM object released.
			if (shellViewObj != null) {
				//////////////////////////////////////////////
				// ビューのリリース
				//////////////////////////////////////////////
				// サブクラス解除
				lvw.ReleaseHandle();
				// アクティブを解除
				shellViewObj.UIActivate(Win32Flags.SVUIA_STATUS.SVUIA_DEACTIVATE);
				// オブジェクトの破棄
				shellViewObj.DestroyViewWindow();
				// Comオブジェクト解除
				ShellFunctions.ReleaseComObject(shellViewObj);
				// Cleared so later calls see no view and return early.
				shellViewObj = null;
			}
		}

		/// <summary>
		/// IDataObjectを取得する
		/// </summary>
		/// <param name="svgioVal">SVGIO Flags</param>
		private CIDAShellItems GetIDLs(uint svgioVal)
		{
			CIDAShellItems cidaIDLs = null;
			
			IFolderView iFV = GetIFolderView();
			// Without IFolderView the selection is read from IShellView directly; if there is no
			// view at all, the resulting exception is swallowed and null is returned.
			if (iFV == null) {
				// IShellView から直接取る
				try {
					IntPtr ptrDataObj = new IntPtr();
					// IShellView -> IDataObject
					uint hres = shellViewObj.GetItemObject(svgioVal, ref ShellGUIDs.IID_IDataObject, ref ptrDataObj);
					if (hres == 0) {
						IDataObject dataObj = (IDataObject)Marshal.GetObjectForIUnknown(ptrDataObj);
						// The wrapper from GetObjectForIUnknown keeps its own reference, so the
						// raw pointer's reference is dropped.
						Marshal.Release(ptrDataObj);
						cidaIDLs = new CIDAShellItems(dataObj);
					}
				}
				catch {
				}
			}
			else {
				try {
					// IFolderView -> IDataObject -> CIDAShellItems
					IntPtr ppv = IntPtr.Zero;
					iFV.Items(svgioVal, ref ShellGUIDs.IID_IDataObject, ref ppv);
					if (ppv != IntPtr.Zero) {
						IDataObject shDataObj = (IDataObject)Marshal.GetObjectForIUnknown(ppv);
						// The wrapper holds its own reference to the data object.
						Marshal.Release(ppv);
						cidaIDLs = new CIDAShellItems(shDataObj);
					}
				}
				catch {
				}
				finally {
					ShellFunctions.ReleaseComObject(iFV);
				}
			}

			return cidaIDLs;
		}

		/// <summary>
		/// GetIDLsの初期値付
		/// </summary>
		/// <returns></returns>
		private CIDAShellItems GetIDLs()
		{
			// All items in view order, the set behind ShellItems and the list properties.
			return GetIDLs(SVGIO_ALLVIEW_VIEWORDER);
		}

		/// <summary>
		/// 選択されているアイテムを取得する
		/// </summary>
		/// <returns>選択されているアイテムのFQPIDLリスト</returns>
		private CIDAShellItems GetSelectedIDLs()
		{
			// Only selected items in view order, the set behind SelectedShellItems and
			// OnDefaultCommand.
			return GetIDLs(SVGIO_SELECTION_VIEWORDER);
		}

		/// <summary>
		/// OnItemChanged イベントを呼ぶ
		/// </summary>
		/// <param name="index"></param>
		/// <param name="newState"></param>
		private void OnItemChanged_CallEvent(int index, uint newState)
		{
			// The event is raised only when a handler is subscribed.
			if (itemChanged != null) {
				ItemChangedEventArgs ice = new ItemChangedEventArgs(index, newState);
				itemChanged(this, ice);
			}
		}
			
		/// <summary>
		/// ItemListを破棄
		/// </summary>
		private void DisposeItemList()
		{
			if (itemList != null) {
				int count = itemList.Count - 1;
				// Items are disposed from the end backwards; null entries are skipped.
				for (int i = count; i >= 0; --i) {
					if (itemList[i] != null) {
						itemList[i].Dispose();
					}
				}
				// Cleared so a later call, or Dispose after a rebuild, does not dispose the same
				// items twice.
				itemList = null;
			}
		}
	}

	#endregion
}
