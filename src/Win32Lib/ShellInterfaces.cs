using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torridex
{
	namespace Win32Lib
	{
		/// <summary>
		/// A folder of the shell namespace. Methods stay in vtable order; methods without
		/// PreserveSig throw when the folder returns a failure.
		/// </summary>
		[ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellFolder
		{
			void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
			[PreserveSig]
			int EnumObjects(IntPtr hwnd, uint grfFlags, out IntPtr ppenumIDList);
			void BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
			void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
			/// <summary>
			/// The order of the two items is in the low word of the result: negative, zero or
			/// positive.
			/// </summary>
			[PreserveSig]
			int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
			void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
			void GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref uint rgfInOut);
			/// <summary>
			/// apidl is the first of cidl consecutive relative item ID lists.
			/// </summary>
			void GetUIObjectOf(IntPtr hwndOwner, int cidl, ref IntPtr apidl, ref Guid riid, out int rgfReserved, [In, Out] ref IUnknown ppv);
			void GetDisplayNameOf(IntPtr pidl, uint uFlags, out Win32Structs.STRRET pName);
			void SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
		}

		[ComImport, Guid("000214F2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumIDList
		{
			/// <summary>S_OK while an item was fetched, S_FALSE (1) at the end.</summary>
			[PreserveSig]
			int Next(uint celt, out IntPtr rgelt, ref uint pceltFetched);
		}

		[ComImport, Guid("000214E3-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellView
		{
			[PreserveSig]
			uint GetWindow(out IntPtr windowHandle);
			[PreserveSig]
			uint ContextSensitiveHelp(bool fEnterMode);
			[PreserveSig]
			uint TranslateAcceleratorA(ref Message Msg);
			[PreserveSig]
			uint EnableModeless(bool enable);
			[PreserveSig]
			uint UIActivate([MarshalAs(UnmanagedType.U4)] Win32Flags.SVUIA_STATUS activtionState);
			[PreserveSig]
			uint Refresh();
			[PreserveSig]
			uint CreateViewWindow([MarshalAs(UnmanagedType.Interface), In] IShellView previousShellView, [In] ref Win32Structs.FOLDERSETTINGS folderSetting, [In] IShellBrowser shellBrowser, [In] ref Win32Structs.RECT bounds, [In, Out] ref IntPtr handleOfCreatedWindow);
			[PreserveSig]
			uint DestroyViewWindow();
			[PreserveSig]
			uint GetCurrentInfo(ref Win32Structs.FOLDERSETTINGS pfs);
			[PreserveSig]
			uint AddPropertySheetPages([In, MarshalAs(UnmanagedType.U4)] uint reserved, [In] IntPtr functionPointer, [In] IntPtr lparam);
			[PreserveSig]
			uint SaveViewState();
			[PreserveSig]
			uint SelectItem(IntPtr pidlItem, [MarshalAs(UnmanagedType.U4)] uint flags);
			[PreserveSig]
			uint GetItemObject([MarshalAs(UnmanagedType.U4)] uint AspectOfView, ref Guid riid, ref IntPtr ppv);
		}

		[ComImport, Guid("000214E2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellBrowser
		{
			[PreserveSig]
			uint GetWindow(out IntPtr hWnd);
			[PreserveSig]
			uint ContextSensitiveHelp(bool fEnterMode);
			[PreserveSig]
			uint InsertMenusSB(IntPtr hmenuShared, out IntPtr lpMenuWidths);
			[PreserveSig]
			uint SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);
			[PreserveSig]
			uint RemoveMenusSB(IntPtr hmenuShared);
			[PreserveSig]
			uint SetStatusTextSB(IntPtr pszStatusText);
			[PreserveSig]
			uint EnableModelessSB(bool fEnable);
			[PreserveSig]
			uint TranslateAcceleratorSB(ref Message pmsg, ushort wID);
			[PreserveSig]
			uint BrowseObject(IntPtr pidl, uint wFlags);
			[PreserveSig]
			uint GetViewStateStream(uint grfMode, out IStream ppStrm);
			[PreserveSig]
			uint GetControlWindow(uint id, out IntPtr phwnd);
			[PreserveSig]
			uint SendControlMsg(uint id, uint uMsg, uint wParam, uint lParam, ref IntPtr pret);
			[PreserveSig]
			uint QueryActiveShellView(ref IShellView ppshv);
			[PreserveSig]
			uint OnViewWindowActive(ref IShellView pshv);
			[PreserveSig]
			uint SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags);
		}

		/// <summary>
		/// IncludeObject answers S_OK (0) to show an item and S_FALSE (1) to hide it.
		/// </summary>
		[ComImport, Guid("000214F1-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface ICommDlgBrowser
		{
			[PreserveSig]
			uint OnDefaultCommand([MarshalAs(UnmanagedType.Interface)] IShellView ppshv);
			[PreserveSig]
			uint OnStateChange([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, uint uChange);
			[PreserveSig]
			uint IncludeObject([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, IntPtr pidl);
		}

		/// <summary>
		/// The ICommDlgBrowser methods come first again, since a ComImport interface takes no
		/// slots from another.
		/// </summary>
		[ComImport, Guid("10339516-2894-11D2-9039-00C04F8EEB3E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface ICommDlgBrowser2
		{
			[PreserveSig]
			uint OnDefaultCommand([MarshalAs(UnmanagedType.Interface)] IShellView ppshv);
			[PreserveSig]
			uint OnStateChange([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, uint uChange);
			[PreserveSig]
			uint IncludeObject([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, IntPtr pidl);
			[PreserveSig]
			uint Notify([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, uint dwNotifyType);
			[PreserveSig]
			uint GetDefaultMenuText([MarshalAs(UnmanagedType.Interface)] IShellView ppshv, [MarshalAs(UnmanagedType.LPWStr)] ref string pszText, ref int cchMax);
			[PreserveSig]
			uint GetViewFlags(out uint pdwFlags);
		}

		/// <summary>
		/// Item indexes are in view order. The methods up to SelectItem keep their vtable slots.
		/// </summary>
		[ComImport, Guid("CDE725B0-CCC9-4519-917E-325D72FAB4CE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IFolderView
		{
			void GetCurrentViewMode(out uint pViewMode);
			void SetCurrentViewMode(uint ViewMode);
			void GetFolder(ref Guid riid, out IntPtr ppv);
			void Item(int iItemIndex, out IntPtr ppidl);
			void ItemCount(uint uFlags, out int pcItems);
			void Items(uint uFlags, ref Guid riid, ref IntPtr ppv);
			void GetSelectionMarkedItem(out int piItem);
			void GetFocusedItem(out int piItem);
			void GetItemPosition(IntPtr pidl, out Win32Structs.POINT ppt);
			void GetSpacing(ref Win32Structs.POINT ppt);
			void GetDefaultSpacing(out Win32Structs.POINT ppt);
			void GetAutoArrange();
			void SelectItem(int iItem, uint dwFlags);
		}

		[ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IContextMenu
		{
			/// <summary>
			/// Adds the items with ids from idCmdFirst; the result's low word counts the ids used.
			/// </summary>
			[PreserveSig]
			uint QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
			void InvokeCommand(ref Win32Structs.CMINVOKECOMMANDINFO pici);
		}

		[ComImport, Guid("000214F4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IContextMenu2
		{
			[PreserveSig]
			uint QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
			void InvokeCommand(ref Win32Structs.CMINVOKECOMMANDINFO pici);
		}

		[ComImport, Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IContextMenu3
		{
			[PreserveSig]
			uint QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
			void InvokeCommand(ref Win32Structs.CMINVOKECOMMANDINFO pici);
		}

		/// <summary>
		/// A stream; the library only holds it and hands it to the shell view.
		/// </summary>
		[ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IStream
		{
		}

		/// <summary>
		/// The shell's data object. Forms code that also uses System.Windows.Forms names it through
		/// an alias.
		/// </summary>
		[ComImport, Guid("0000010E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDataObject
		{
			[PreserveSig]
			uint GetData(ref Win32Structs.FORMATETC format, ref Win32Structs.STGMEDIUM medium);
			[PreserveSig]
			uint GetDataHere(ref Win32Structs.FORMATETC format, ref Win32Structs.STGMEDIUM medium);
			[PreserveSig]
			uint QueryGetData(ref Win32Structs.FORMATETC format);
		}
	}
}
