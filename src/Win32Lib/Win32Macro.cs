/*
 * Static helpers that turn list-view and tree-view window messages into Win32Api.SendMessage
 * calls, so callers pass typed structs and get bool or int results back. Bit helpers for HRESULTs,
 * resource ids, overlay masks and 32-bit packing sit alongside them. Nothing keeps state, and the
 * private constructor blocks instances.
 */
using System;

namespace Torridex.Win32Lib
{
    public class Win32Macro
    {
        /// <summary>インスタンス化防止</summary>
        private Win32Macro()
        {
            // nop
        }

        public static IntPtr TreeView_SetImageList(IntPtr hWnd, IntPtr himl, int iImageList)
        {
            // TVM_SETIMAGELIST
            return Win32Api.SendMessage(hWnd, 0x1109u, iImageList, himl);
        }

        public static IntPtr ListView_SetImageList(IntPtr hWnd, IntPtr himl, int iImageList)
        {
            // LVM_SETIMAGELIST
            return Win32Api.SendMessage(hWnd, 0x1003u, iImageList, himl);
        }

        public static int ListView_InsertItem(IntPtr hLVWnd, ref Win32Structs.LVITEM pItem)
        {
            // LVM_INSERTITEM
            return Win32Api.SendMessage(hLVWnd, 0x1007u, 0, ref pItem);
        }

        /// <summary>
        /// The bool-returning wrappers report true whenever SendMessage returns nonzero.
        /// </summary>
        public static bool ListView_SetItem(IntPtr hLVWnd, ref Win32Structs.LVITEM pItem)
        {
            // LVM_SETITEM
            return (Win32Api.SendMessage(hLVWnd, 0x1006u, 0, ref pItem) != 0);
        }

        public static bool ListView_GetItem(IntPtr hLVWnd, ref Win32Structs.LVITEM pItem)
        {
            // LVM_GETITEM
            return (Win32Api.SendMessage(hLVWnd, 0x1005u, 0, ref pItem) != 0);
        }

        public static void ListView_SetItemCount(IntPtr hLVWnd, int cItems)
        {
            // LVM_SETITEMCOUNT
            Win32Api.SendMessage(hLVWnd, 0x102Fu, cItems, 0);
        }

        public static bool ListView_SetItemState(IntPtr hLVWnd, int i, uint data, uint mask)
        {
            // Only stateMask and state are set; the item index travels in wParam, so iItem in the
            // struct stays zero.
            Win32Structs.LVITEM item = new Win32Structs.LVITEM
            {
                stateMask = mask,
                state = data
            };
            // LVM_SETITEMSTATE
            return (Win32Api.SendMessage(hLVWnd, 0x102Bu, i, ref item) != 0);
        }

        public static int ListView_GetItemText(IntPtr hLVWnd, int i, int iSubItem, out string text)
        {
            // The buffer holds MAX_PATH UTF-16 characters, so its byte size is MAX_PATH *
            // sizeof(char), two bytes per character.
            Win32Structs.LVITEM item = new Win32Structs.LVITEM
            {
                iSubItem = iSubItem,
                cchTextMax = Win32Flags.MAX_PATH,
                pszText = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(Win32Flags.MAX_PATH * sizeof(char))
            };

            try
            {
                // LVM_GETITEMTEXTW
                int status = Win32Api.SendMessage(hLVWnd, 0x1073u, i, ref item);
                // The reply is the number of characters copied, and zero or less gives an empty
                // string.
                if (status > 0)
                {
                    // Reading exactly status characters does not depend on a terminator in the
                    // buffer.
                    text = System.Runtime.InteropServices.Marshal.PtrToStringAuto(item.pszText, status);
                }
                else
                {
                    text = "";
                }
                return status;
            }
            finally
            {
                // Freed in finally so the unmanaged buffer is returned even if SendMessage or the
                // copy throws; text already holds a managed copy.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item.pszText);
            }
        }

        public static int ListView_GetItemCount(IntPtr hLVWnd)
        {
            // LVM_GETITEMCOUNT
            return Win32Api.SendMessage(hLVWnd, 0x1004u, 0, 0);
        }

        public static int ListView_GetNextItem(IntPtr hLVWnd, int iStart, uint flags)
        {
            // LVM_GETNEXTITEM
            return Win32Api.SendMessage(hLVWnd, 0x100Cu, iStart, (int)flags);
        }

        public static bool ListView_SetTileInfo(IntPtr hLVWnd, ref Win32Structs.LVTILEINFO pInfo)
        {
            // LVM_SETTILEINFO
            return (Win32Api.SendMessage(hLVWnd, 0x10A4u, 0, ref pInfo) != 0);
        }

        public static bool ListView_DeleteItem(IntPtr hLVWnd, int itemIndex)
        {
            // LVM_DELETEITEM
            return (Win32Api.SendMessage(hLVWnd, 0x1008u, itemIndex, 0) != 0);
        }

        public static bool ListView_DeleteAllItems(IntPtr hLVWnd)
        {
            // LVM_DELETEALLITEMS
            return (Win32Api.SendMessage(hLVWnd, 0x1009u, 0, 0) != 0);
        }

        public static bool TreeView_SetItem(IntPtr hTVWnd, ref Win32Structs.TVITEM pitem)
        {
            // TVM_SETITEM
            return (Win32Api.SendMessage(hTVWnd, 0x110Du, 0, ref pitem) != 0);
        }

        /// <summary>
        /// Unlike the other wrappers this goes through Win32Api.Sort, passing the sort struct by
        /// reference and recurse as wParam.
        /// </summary>
        public static bool TreeView_SortChildrenCB(IntPtr hTVWnd, ref Win32Structs.TVSORTCB psort, int recurse)
        {
            // TVM_SORTCHILDRENCB
            return (Win32Api.Sort(hTVWnd, 0x1115, recurse, ref psort) != 0);
        }

        public static uint IndexToOverlayMask(int idx)
        {
            // The overlay index is shifted into bits 8 and up of the state value; for example, idx
            // 2 gives 0x200.
            return (uint)(idx << 8);
        }

        public static bool Succeeded(uint HResult)
        {
            // Bit 31 of an HRESULT marks failure: 0 (S_OK) and 1 (S_FALSE) succeed, while
            // 0x80004005 fails.
            return (HResult & 0x80000000) == 0;
        }

        public static bool Failed(uint HResult)
        {
            return (HResult & 0x80000000) != 0;
        }

        public static IntPtr MAKEINTRESOURCE(uint res)
        {
            // Only the low 16 bits survive; for example, 0x10065 becomes 0x65.
            return (IntPtr)(0xffff & res);
        }

        public static uint MAKELONG(UInt16 wLow, UInt16 wHigh)
        {
            // The low word goes in bits 0-15 and the high word in bits 16-31; for example, wLow
            // 0x1234 with wHigh 0x0001 gives 0x00011234.
            return (uint)(wLow | (wHigh << 16));
        }

        public static int UInt32ToInt32(uint val)
        {
            // Example: 0xFFFFFFFE minus 1 is 0xFFFFFFFD, inverted that is 2, and the result is -2.
            if ((val & 0x80000000) != 0)
            {
                // Two's complement by hand: subtracting one and inverting gives the magnitude, so
                // 0xFFFFFFFF becomes 1 and the method returns -1. The magnitude is negated as an
                // int, so 0x80000000 gives int.MinValue instead of Convert.ToInt32's
                // OverflowException.
                val = ((uint)~(val - 1));
                return unchecked(-(int)val);
            }

            // Below 0x80000000 the value fits in an int, so Convert.ToInt32 returns it unchanged
            // and cannot throw.
            return Convert.ToInt32(val);
        }
    }
}
