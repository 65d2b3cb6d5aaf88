using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torridex
{
	namespace Win32Lib
	{
		/// <summary>
		/// Methods must stay in vtable order after the three IUnknown slots the runtime adds for
		/// InterfaceIsIUnknown; reordering or inserting a method makes calls land on the wrong
		/// slot.
		/// </summary>
		[ComImport, Guid("0C6C4200-C589-11D0-999A-00C04FD655E1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellOverlayIdentifier
		{
			/// <summary>
			/// PreserveSig hands back the raw HRESULT, so S_FALSE (1) stays distinct from S_OK (0)
			/// instead of both counting as plain success.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string pwszPath, [MarshalAs(UnmanagedType.U4)] int dwAttrib);
			/// <summary>
			/// Without PreserveSig a failing HRESULT is thrown as an exception and the out values
			/// are not to be read; pwszIconFile is the caller's buffer of cchMax characters.
			/// </summary>
			void GetOverlayInfo([MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pwszIconFile, int cchMax, out int pIndex, [MarshalAs(UnmanagedType.U4)] out Win32Flags.ISIOI pdwFlags);
			void GetPriority(out int pPriority);
		}

		/// <summary>
		/// IShellIconOverlay returns a zero-based index
		/// to Shell image list.
		/// </summary>
		[ComImport, Guid("7D688A70-C613-11D0-999B-00C04FD655E1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellIconOverlay
		{
			/// <summary>
			/// The raw HRESULT is returned; pIndex is meaningful only when it reports success.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetOverlayIndex(IntPtr pidl, out int pIndex);
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetOverlayIconIndex(IntPtr pidl, out int pIconIndex);
		}

		/// <summary>
		/// All IShellView methods are repeated ahead of the IShellView2 ones because a ComImport
		/// interface gets no slots from a base interface; this order is the vtable layout and must
		/// not change.
		/// </summary>
		[ComImport, Guid("88E39E80-3578-11CF-AE69-08002B2E1262"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IShellView2
		{
			// This is a required method for IShellView2, but it isn't used.
			[PreserveSig]
			uint GetWindow(out IntPtr windowHandle);

			// This is a required method for IShellView2, but it isn't used.
			[PreserveSig]
			uint ContextSensitiveHelp(
				bool fEnterMode);

			// This is a required method for IShellView2, but it isn't used.
			[PreserveSig]
			uint TranslateAcceleratorA(
				ref Message Msg);

			/// <summary>
			/// Enables or disables modeless dialog boxes.
			/// </summary>
			/// <param name="enable">True to enable and false to disable.</param>
			/// <returns>This function can return the standard return values E_INVALIDARG or 
			/// S_OK.</returns>
			[PreserveSig]
			uint EnableModeless(
				bool enable);

			/// <summary>
			/// Notifies the view object that it is about to be activated (uState is 
			/// SVUIA_INPLACEACTIVATE). The object in turn should merge its menus with 
			/// the in-place frame. The object should call OleSetMenuDescriptor to give 
			/// the frame hints for doing the merging.
			/// </summary>
			/// <param name="activationState">Flags indicating the in-place activation state of the 
			/// object. This parameter receives one of the member of the enumeration SVUIA_STATUS. 
			/// </param>
			/// <returns>This function can return the standard return values E_FAIL, E_INVALIDARG, 
			/// E_POINTER, or S_OK.</returns>
			[PreserveSig]
			uint UIActivate(
				[MarshalAs(UnmanagedType.U4)] Win32Flags.SVUIA_STATUS activationState);

			/// <summary>
			/// Instructs the folder view object to refresh its content, possibly changing the 
			/// selection state and focused item to the defaults.
			/// </summary>
			/// <returns>This function can return the standard return values E_FAIL, E_UNEXPECTED, 
			/// or S_OK.</returns>
			[PreserveSig]
			uint Refresh();

			/// <summary>
			/// Used by the Explorer to determine the view window for this Shell view object.
			/// The view window is used by the Explorer during context menu handling as the parent 
			/// window for dialog boxes, property sheets, and as the basis for positioning the 
			/// context menu.
			/// </summary>
			/// <param name="previousShellView">A pointer to the previous IShellView interface if doing a 
			/// view mode switch. Will be NULL when the view needs to be created by default, for example, 
			/// when a folder is first opened. </param>
			/// <param name="folderSetting">Pointer to a structure specifying the folder settings.</param>
			/// <param name="shellBrowser">Pointer to the IShellBrowser interface.</param>
			/// <param name="bounds">Pointer to the rectangle The Shell view window may attempt to 
			/// use this rectangle, depending on the value returned for pWindow.</param>
			/// <param name="handleOfCreatedWindow">Pointer to the handle to the new Shell view window, which 
			/// depends on the state of the view and the client per the previous parameter, as the following 
			/// conditions apply:
			/// If pWindow on entry is 0, the callee creates a new window no matter what the state 
			///		of the view and sets this parameter to point to the new window.
			/// If the pWindow value is not 0: </param>
			/// <returns>This function can return the standard return values E_FAIL, E_INVALIDARG, 
			/// E_OUTOFMEMORY, or S_OK.</returns>
			[PreserveSig]
			uint CreateViewWindow(
				[MarshalAs(UnmanagedType.Interface), In]
				IShellView previousShellView, 
				[In]
				ref Win32Structs.FOLDERSETTINGS folderSetting, 
				[In]
				IShellBrowser shellBrowser,
				[In] 
				ref Win32Structs.RECT bounds, 
				[In, Out]
				ref IntPtr handleOfCreatedWindow);

			/// <summary>
			/// Destroys the view window. The view must be UI-inactive prior to this method 
			/// being called.
			/// </summary>
			/// <returns>This function can return the standard return values E_FAIL, E_UNEXPECTED, 
			/// or S_OK.</returns>
			[PreserveSig]
			uint DestroyViewWindow();

			/// <summary>
			/// Returns information about the current folder and its view settings.
			/// </summary>
			/// <param name="pfs">A pointer to a FOLDERSETTINGS structure that receives the current 
			/// folder information.</param>
			/// <returns>This function can return the standard return values E_FAIL, E_UNEXPECTED, 
			/// or S_OK.</returns>
			[PreserveSig]
			uint GetCurrentInfo(
				ref Win32Structs.FOLDERSETTINGS pfs);

			/// <summary>
			/// Adds a page to the view's property sheet
			/// </summary>
			/// <param name="reserved">Unused.</param>
			/// <param name="functionPointer">PFNSVADDPROPSHEETPAGE function pointer. Can be NULL.</param>
			/// <param name="lparam">Data you provide that is to be passed into the PFNSVADDPROPSHEETPAGE function. 
			/// Can be NULL.</param>
			/// <returns>This function can return the standard return values E_FAIL, E_INVALIDARG, or S_OK.</returns>
			[PreserveSig]
			uint AddPropertySheetPages(
				[In, MarshalAs(UnmanagedType.U4)]
				uint reserved, 
				[In]
				IntPtr functionPointer, 
				[In]
				IntPtr lparam);

			/// <summary>
			/// Saves device dependent view state information in a stream. The view saves only that information 
			/// that IShellView::CreateViewWindow cannot set.
			/// </summary>
			/// <returns>This function can return the standard return values E_FAIL, E_UNEXPECTED, or S_OK.</returns>
			[PreserveSig]
			uint SaveViewState();

			/// <summary>
			/// Selects and possibly gives the focus to an item in the view.
			/// </summary>
			/// <param name="pidlItem">The item to select. Note that, for Windows 95 and Windows NT 4, only simple 
			/// (child) pidl values are allowed, not qualified (absolute) pidls. To use qualified (absolute) pidls, 
			/// see SelectAndPositionItem.</param>
			/// <param name="flags">One or more of the following constants that specify how to perform the selection. 
			/// Cannot be combined.</param>
			/// <returns>This function can return the standard return values E_FAIL or S_OK.</returns>
			[PreserveSig]
			uint SelectItem(
				IntPtr pidlItem,
				[MarshalAs(UnmanagedType.U4)]
				uint flags);

			/// <summary>
			/// Returns an interface that represents the current selection in the folder. See IShellView::GetItemObject.
			/// </summary>
			/// <param name="AspectOfView">Value indicating which view to return; can be one or more of the View aspect integer constants.</param>
			/// <param name="riid">A reference to the desired interface ID.</param>
			/// <param name="ppv">When this method returns, contains an interface pointer specified by riid.</param>
			/// <returns>If this function succeeds, it returns S_OK. Otherwise, it returns an HRESULT error code.</returns>
			[PreserveSig]
			uint GetItemObject(
				[MarshalAs(UnmanagedType.U4)]
				uint AspectOfView,
				ref Guid riid,
				ref IntPtr ppv);

			/// <summary>
			/// The IShellView2 methods start here and must follow every inherited method in this
			/// exact order.
			/// </summary>
			[PreserveSig]
			uint GetView(
				out Guid pvid, 
				[In]
				uint uView);

			/// <summary>
			/// Declared after GetView to match its slot position.
			/// </summary>
			[PreserveSig]
			uint CreateViewWindow2(
				ref Win32Structs.SV2CVW2_PARAMS SV2CreateParams);

			/// <summary>
			/// Slot order matters here too; moving it shifts every later call.
			/// </summary>
			[PreserveSig]
			uint HandleRename(
				 IntPtr pidlNew);


			/// <summary>
			/// Last vtable slot of this interface; new methods may only be added below it.
			/// </summary>
			[PreserveSig]
			uint SelectAndPositionItem(
				IntPtr pidlItem,
				uint uFlags,
				ref Win32Structs.POINT Point);
		}

		/// <summary>
		/// The IUnknown interface is the parent interface for all COM 
		/// interfaces.
		/// </summary>
		/// <remarks>
		/// All interfaces must inherit from IUnknown and implement its three
		/// methods. The only method that must be explicitly called is the
		/// <see cref="Release"/> method.
		/// </remarks>
		[Guid("00000000-0000-0000-C000-000000000046")]
		[ComImport(),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IUnknown
		{
			/// <summary>
			/// This method retrieves pointers to the supported interfaces on
			/// an object.
			/// </summary>
			/// <param name="riid">
			/// Requested reference identifier (REFIID)
			/// </param>
			[PreserveSig()]
			IntPtr QueryInterface(ref Guid riid);

			/// <summary>
			/// Called whenever the program duplicates an instance object's
			/// interface pointer.
			/// </summary>
			[PreserveSig()]
			uint AddRef();

			/// <summary>
			/// Called when the pointer is no longer needed. If this is the
			/// final release, the object's memory is freed.
			/// </summary>
			[PreserveSig()]
			uint Release();
		}

		/// <summary>
		/// Enumerations indicating how the shell items should be sorted.
		/// </summary>
		public enum ShellItemSortType { NONE, NAME, SIZE, TYPE, DATETIME };
	}
	namespace Windows
	{
		namespace Forms
		{
			/// <summary>
			/// The values are distinct bits so parts combine; Year | Day is 5, and a test for one
			/// part must mask rather than compare for equality.
			/// </summary>
			[Flags]
			public enum TDatePart
			{
				/// <summary>
				/// Each part has a single bit; a new part needs the next unused power of two, 0x8.
				/// </summary>
				Year = 0x1,
				Month = 0x2,
				Day = 0x4
			}

			/// <summary>
			/// Members are sorted as text, not by number, and values come from position: Custom10
			/// is 11 while Custom2 is 21. Inserting a member renumbers everything after it, so
			/// stored numeric values would change meaning.
			/// </summary>
			public enum ExcelKnownColors
			{
				/// <summary>
				/// First member, so it is 0, the value of an unset field.
				/// </summary>
				None,
				Aqua,
				Black,
				BlackCustom,
				Blue,
				Blue_grey,
				BlueCustom,
				Bright_green,
				Brown,
				Custom0,
				Custom1,
				Custom10,
				Custom11,
				Custom12,
				Custom13,
				Custom14,
				Custom15,
				Custom16,
				Custom17,
				Custom18,
				Custom19,
				Custom2,
				Custom20,
				Custom21,
				Custom22,
				Custom23,
				Custom24,
				Custom25,
				Custom26,
				Custom27,
				Custom28,
				Custom29,
				Custom3,
				Custom30,
				Custom31,
				Custom32,
				Custom33,
				Custom34,
				Custom35,
				Custom36,
				Custom37,
				Custom38,
				Custom39,
				Custom4,
				Custom40,
				Custom41,
				Custom42,
				Custom43,
				Custom44,
				Custom45,
				Custom46,
				Custom47,
				Custom48,
				Custom49,
				Custom5,
				Custom50,
				Custom51,
				Custom52,
				Custom53,
				Custom54,
				Custom55,
				Custom56,
				Custom6,
				Custom7,
				Custom8,
				Custom9,
				Cyan,
				Dark_blue,
				Dark_green,
				Dark_red,
				Dark_teal,
				Dark_yellow,
				Gold,
				Green,
				Grey_25_percent,
				Grey_40_percent,
				Grey_50_percent,
				Grey_80_percent,
				Indigo,
				Lavender,
				Light_blue,
				Light_green,
				Light_orange,
				Light_turquoise,
				Light_yellow,
				LightGreen,
				Lime,
				Magenta,
				Olive_green,
				Orange,
				Pale_blue,
				Pink,
				Plum,
				Red,
				Red2,
				Rose,
				Sea_green,
				Sky_blue,
				Tan,
				Teal,
				Turquoise,
				Violet,
				White,
				WhiteCustom,
				Yellow,
				YellowCustom
			}
		}
	}
	namespace Windows
	{
		namespace Forms
		{
			/// <summary>
			/// dtHorizontal is 0 and so is the default direction.
			/// </summary>
			public enum TDirection { dtHorizontal, dtVertical }
			/// <summary>
			/// Nil is 0, so an unset field means no first part is selected.
			/// </summary>
			public enum TFirstSelection { Nil, Year, Month, Day }
			/// <summary>
			/// All is 0 and therefore the default.
			/// </summary>
			public enum TSelectionOfYear { All, LastTwo }
			public delegate void DateChangedEventHandler(System.Object sender, DateChangedEventArgs e);
			public delegate void DateValueErrorEventHandler(System.Object sender, DateValueErrorEventArgs e);
			/// <summary>
			/// The Message is a struct passed by ref, so a handler that sets Result or other fields
			/// changes the caller's copy.
			/// </summary>
			public delegate void DeleteAllItemsHandler(ref Message msg);
			/// <summary>
			/// Passed by ref for the same reason: changes the handler makes to the message reach
			/// the caller.
			/// </summary>
			public delegate void GetDispInfoHandler(ref Message msg, string dateFormat, string timeFormat);
			public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);
			/// <summary>
			/// Declared as a delegate type; subscribers receive the sender and the command
			/// arguments.
			/// </summary>
			public delegate void OnShellViewDefaultCommand(System.Object sender, ShellViewDefCmdArgs e);
		}
	}
}
