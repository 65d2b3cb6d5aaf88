/*
 * Shows the contents of a shell folder in a list-view whose item data comes from the assigned root
 * ShellItem. Assigning RootShellItem subscribes that item's display-info and delete-all handlers,
 * fills and sorts the list, and raises the root-changed event. WndProc then routes reflected
 * list-view notifications to those handlers and turns item-change notifications into
 * OnItemChanged. Column clicks re-sort through the root. The selection helpers walk selected
 * indices with native list-view calls and map each index back to a ShellItem through the root.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Torridex.Win32Lib;

namespace Torridex.Windows.Forms
{
	public class FileListView : System.Windows.Forms.ListView
	{
		private System.ComponentModel.Container components = null;
		// イベントハンドラ
		private event GetDispInfoHandler OnGetDispInfo;
		/// <summary>
		/// This event and OnGetDispInfo only ever hold the current root's handlers; the
		/// RootShellItem setter swaps them when the root changes.
		/// </summary>
		private event DeleteAllItemsHandler OnDeleteAllItems;
		/// <summary>
		/// Private backing events for the public OnRootShellItemChanged and OnItemChanged, whose
		/// add and remove accessors forward here so that only this class can raise them.
		/// </summary>
		private event System.EventHandler OnRootShellItemChangedEvent;
		private event ItemChangedEventHandler OnItemChangedEvent;
		/// <summary>
		/// Sort state kept between column clicks: clicking the column of the current sortType flips
		/// this order, and any other column resets it to ascending.
		/// </summary>
		private System.Windows.Forms.SortOrder ColumnSortOrder = System.Windows.Forms.SortOrder.Ascending;
		private ShellItemSortType sortType = ShellItemSortType.NAME;
		private Torridex.Win32Lib.ShellItem rootShellItem = null;
		/// <summary>
		/// Maps the clicked column index to a sort type; OnColumnClick ignores clicks on a column
		/// at index 4 or higher.
		/// </summary>
		private Torridex.Win32Lib.ShellItemSortType[] arrSortType = {
																	Torridex.Win32Lib.ShellItemSortType.NAME,
																	Torridex.Win32Lib.ShellItemSortType.SIZE,
																	Torridex.Win32Lib.ShellItemSortType.TYPE,
																	Torridex.Win32Lib.ShellItemSortType.DATETIME
																 };

		public FileListView()
		{
			InitializeComponent();
			// Columns are set up at construction, while the system image list is attached in
			// InitLayout, which runs when the control is added to a container.
			Torridex.Win32Lib.ShellItem.ListView_SetColumn(this);
		}

		protected override void InitLayout()
		{
			base.InitLayout();
			Torridex.Win32Lib.ShellItem.ListView_SetSysImageList(this);
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード 
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams =  base.CreateParams;
				// Adds a style bit to the creation parameters, so it takes effect whenever the
				// window handle is created.
				createParams.Style |= 0x1000;
				return createParams;
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Only the display-info notification counts as fully handled; every other message,
			// including the delete-all and item-changed notifications, still goes on to the base
			// ListView.
			bool processed = false;
			switch(m.Msg)
			{
				case 0x204E: // OCM_NOTIFY
					Win32Structs.NMHDR nmhdr = (Win32Structs.NMHDR)m.GetLParam(typeof(Win32Structs.NMHDR));
					// The code field is compared as uint because these notification codes are
					// negative when read as a signed int.
					switch((uint)nmhdr.code)
					{
						case 0xFFFFFF4F: // LVN_GETDISPINFOW
							// The root's handler receives the message together with these date and
							// time format strings.
							this.OnGetDispInfo(ref m, "yyyy/MM/dd", "HH:mm:ss");
							processed = true;
							break;
						case 0xFFFFFF98: // LVN_DELETEALLITEMS
							// Before any root item there is no handler to run.
							if(this.OnDeleteAllItems != null)
								this.OnDeleteAllItems(ref m);
							break;
						case 0xFFFFFF9B: // LVN_ITEMCHANGED
							Win32Structs.NMLISTVIEW nmlv = (Win32Structs.NMLISTVIEW)m.GetLParam(typeof(Win32Structs.NMLISTVIEW));
							this.RaiseOnItemChangedEvent(nmlv.iItem, nmlv.uNewState);
							break;
					}
					break;
			}
			if(!processed)
			{
				// Exceptions thrown by the base handler are swallowed here and do not propagate
				// out of WndProc.
				try
				{
					base.WndProc (ref m);
				}catch{}
			}
		}

		protected override void OnColumnClick(System.Windows.Forms.ColumnClickEventArgs e)
		{
			base.OnColumnClick (e);
			if(this.rootShellItem != null)
			{
				if(e.Column < this.arrSortType.Length)
				{
					Cursor.Current = Cursors.WaitCursor;
					try
					{
						// Example: with NAME ascending, clicking column 1 gives SIZE ascending,
						// clicking it again gives SIZE descending, and a third click gives
						// ascending again.
						if(this.sortType == this.arrSortType[e.Column])
						{
							if(this.ColumnSortOrder == System.Windows.Forms.SortOrder.Ascending)
							{
								this.ColumnSortOrder = System.Windows.Forms.SortOrder.Descending;
							}else
							{
								this.ColumnSortOrder = System.Windows.Forms.SortOrder.Ascending;
							}
						}else
						{
							this.sortType = this.arrSortType[e.Column];
							this.ColumnSortOrder = System.Windows.Forms.SortOrder.Ascending;
						}
						this.rootShellItem.SortVirtualListViewItem(
															this, 
															this.sortType, 
															this.ColumnSortOrder
																);
					}finally{
						// The cursor is restored in finally even if sorting throws.
						Cursor.Current = Cursors.Default;
					}
				}
			}
		}

		private void RaiseOnItemChangedEvent(int itemIndex, uint state)
		{
			if(this.OnItemChangedEvent != null)
			{
				ItemChangedEventArgs e = new ItemChangedEventArgs(itemIndex, state);
				this.OnItemChangedEvent(this, e);
			}
		}

		public ShellItem GetShellItem(int itemIndex)
		{
			if(this.rootShellItem != null)
			{
				return this.rootShellItem.GetVirtualListViewShellItem(itemIndex);
			}
			return null;
		}

		public ArrayList GetSelectedItemPathList()
		{
			ArrayList al = new ArrayList();
			if(this.IsHandleCreated)
			{
				if(this.rootShellItem != null)
				{
					// Starts from -1 to get the first selected index, then asks for the next one
					// after each index until -1 says none remain; the list stays empty without a
					// handle or a root.
					for(int i = Win32Macro.ListView_GetNextItem(this.Handle, -1, (uint)Win32Enums.LVNI.SELECTED); i != -1; i = Win32Macro.ListView_GetNextItem(this.Handle, i, (uint)Win32Enums.LVNI.SELECTED))
					{
						Torridex.Win32Lib.ShellItem item = 
							this.rootShellItem.GetVirtualListViewShellItem(i);
						al.Add(item.Path);
					}
				}
			}
			
			return al;
		}
		
		public ArrayList GetSelectedItemDisplayNameList()
		{
			ArrayList al = new ArrayList();
			if(this.IsHandleCreated)
			{
				if(this.rootShellItem != null)
				{
					// Same selection walk as GetSelectedItemPathList, collecting display names in
					// selection order.
					for(int i = Win32Macro.ListView_GetNextItem(this.Handle, -1, (uint)Win32Enums.LVNI.SELECTED); i != -1; i = Win32Macro.ListView_GetNextItem(this.Handle, i, (uint)Win32Enums.LVNI.SELECTED))
					{
						Torridex.Win32Lib.ShellItem item = 
							this.rootShellItem.GetVirtualListViewShellItem(i);
						al.Add(item.DisplayName);
					}
				}
			}
			return al;
		}

		public ArrayList GetSelectedItemRelativePIDLList()
		{
			ArrayList al = new ArrayList();
			if(this.IsHandleCreated)
			{
				if(this.rootShellItem != null)
				{
					for(int i = Win32Macro.ListView_GetNextItem(this.Handle, -1, (uint)Win32Enums.LVNI.SELECTED); i != -1; i = Win32Macro.ListView_GetNextItem(this.Handle, i, (uint)Win32Enums.LVNI.SELECTED))
					{
						Torridex.Win32Lib.ShellItem item = 
							this.rootShellItem.GetVirtualListViewShellItem(i);
						// Each PIDL goes through ItemIDListManager.Copy before it is added, so the
						// list holds what Copy returns.
						al.Add(ItemIDListManager.Copy(item.PIDL));
					}
				}
			}
			return al;
		}

		public void ClearSelection()
		{
			// Without a handle ShellItemCount is 0, so the loop never touches Handle; otherwise
			// each item's selected bit is cleared by passing 0 as the state under the SELECTED
			// mask.
			for(int i = 0 ; i < this.ShellItemCount; i++)
			{
				Win32Macro.ListView_SetItemState(this.Handle, i, 0, (uint)Win32Enums.LVIS.SELECTED);
			}
		}

		public void SelectAll()
		{
			// Passes SELECTED as both the new state and the mask, so only that bit changes on each
			// item.
			for(int i = 0 ; i < this.ShellItemCount; i++)
			{
				Win32Macro.ListView_SetItemState(this.Handle, 
									  i, 
									  (uint)Win32Enums.LVIS.SELECTED, 
									  (uint)Win32Enums.LVIS.SELECTED);
			}
		}

		public void DeleteAllItems()
		{
			if(this.IsHandleCreated)
			{
				Win32Macro.ListView_DeleteAllItems(this.Handle);
			}
		}

		public event System.EventHandler OnRootShellItemChanged
		{
			add
			{
				this.OnRootShellItemChangedEvent += value;
			}
			remove
			{
				this.OnRootShellItemChangedEvent -= value;
			}
		}

		public event ItemChangedEventHandler OnItemChanged
		{
			add
			{
				this.OnItemChangedEvent += value;
			}
			remove
			{
				this.OnItemChangedEvent -= value;	
			}
		}
		#region 公開プロパティ
		/// <summary>
		/// パスの取得および設定をおこないます。
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ShellItem RootShellItem
		{
			get{ return this.rootShellItem; }
			set
			{
				// Assigning null is ignored and leaves the current root, its handlers and the list
				// as they are.
				if(value != null)
				{
					if(this.rootShellItem != null)
					{
						// The list is cleared while the previous root is still subscribed to
						// OnDeleteAllItems, so a delete-all notification raised by the clear
						// reaches the previous root's handler.
						this.DeleteAllItems();
					}
					// Reassigning the same root skips resubscription but still clears, refills,
					// re-sorts and raises the changed event.
					if(value != this.rootShellItem)
					{
						if(rootShellItem != null)
						{
							// Removal works with a fresh delegate because delegates compare equal
							// when they wrap the same target and method.
							this.OnGetDispInfo -= 
								new GetDispInfoHandler(this.rootShellItem.LVNGetDispInfo);
							this.OnDeleteAllItems -= 
								new DeleteAllItemsHandler(this.rootShellItem.LVNDeleteAllItems);
						}
						this.rootShellItem = value;
						this.OnGetDispInfo += 
							new GetDispInfoHandler(this.rootShellItem.LVNGetDispInfo);
						this.OnDeleteAllItems += 
							new DeleteAllItemsHandler(this.rootShellItem.LVNDeleteAllItems);					
					}
	
					this.rootShellItem.FillVirtualListView(
																		this
																		);
					// Every assignment resets sorting to NAME ascending, discarding the column
					// sort chosen before.
					this.sortType = ShellItemSortType.NAME;
					this.ColumnSortOrder = System.Windows.Forms.SortOrder.Ascending;
					this.rootShellItem.SortVirtualListViewItem(
																		this,
																		this.sortType,
																		this.ColumnSortOrder
																		);
					EventArgs e = new EventArgs();
					if(this.OnRootShellItemChangedEvent != null)
					{
						this.OnRootShellItemChangedEvent(this, e);
					}
				}
			}
		}
		
		[ReadOnly(true),Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int ShellItemCount
		{
			get
			{
				if(this.IsHandleCreated)
				{
					// Returns 0 before the handle exists, which keeps the item loops in
					// ClearSelection and SelectAll and the FocusedItemIndex setter from touching
					// Handle.
					return Win32Macro.ListView_GetItemCount(this.Handle);
				}
				return 0;
			}
		}

		[ReadOnly(true),Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ArrayList SelectedShellItemIndices
		{
			get
			{
				ArrayList al = new ArrayList();
				if(this.IsHandleCreated)
				{
					for(int i = Win32Macro.ListView_GetNextItem(this.Handle, -1, (uint)Win32Enums.LVNI.SELECTED); i != -1; i = Win32Macro.ListView_GetNextItem(this.Handle, i, (uint)Win32Enums.LVNI.SELECTED))
					{
						al.Add(i);
					}
				}
				return al;
			}
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FocusedItemIndex
		{
			get
			{
				// Returns the first index with the focused state, or -1 when no item has focus.
				return Win32Macro.ListView_GetNextItem(this.Handle, -1, (uint)Win32Enums.LVNI.FOCUSED);
			}
			set
			{
				// Out-of-range values, including -1 and any index while the list is empty, are
				// ignored.
				if(value >= 0 && value < this.ShellItemCount)
				{
					Win32Macro.ListView_SetItemState(this.Handle, value, (uint)Win32Enums.LVIS.FOCUSED, (uint)Win32Enums.LVIS.FOCUSED);
				}
			}
		}
		#endregion
	}
}
