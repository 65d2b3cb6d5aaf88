/*
 * Reads, copies, splits and joins Windows shell item ID lists (PIDLs) held in COM task memory, and
 * asks shell folders about the items those lists name. A list is a chain of entries, each starting
 * with a 2-byte little-endian size that counts itself, and it ends with a 2-byte zero terminator.
 * GetItemSize, GetNextItem and GetItemListSize drive most of the list walking. New lists come from
 * CreatePIDL, which zero-fills its memory, so copying n item bytes into n+2 bytes leaves a
 * terminated list; such lists belong to the caller and are freed with FreePIDL. Relative PIDLs
 * returned by SHBindToParent point into the absolute list, so that list must outlive them, and
 * SpecialFolderInfo resolves a CSIDL folder lazily and frees what it holds in its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Torridex.Win32Lib {
    /// <summary>
    /// Has only static members plus the nested SpecialFolderInfo and keeps no state of its own, so
    /// every method works solely on the pointers and interfaces passed in.
    /// </summary>
    public class ItemIDListManager {
        /// <summary>
        /// Capacity of the StringBuilder buffers that receive file-system paths from the shell.
        /// </summary>
        public const int MAX_PATH = 260;
        /// <summary>
        /// Byte size of the 16-bit size field that starts each item and of the all-zero terminator
        /// that ends a list; one constant serves both because the terminator is a size field
        /// holding zero.
        /// </summary>
        public const int CPIDL_TERMINATOR_SIZE = 2;

        #region シェルアイコンに関するフラグ値の組み合わせ
        /// <summary>
        /// Preset flag sets for SHGetFileInfo: both icon sets ask for a system image list index for
        /// a PIDL argument and differ only in SHGFI_SMALLICON, while CCloseIcon and COpenIcon pick
        /// the closed or open icon state.
        /// </summary>
        public const Win32Flags.SHGFI CSmallIcon
            = Win32Flags.SHGFI.SHGFI_SYSICONINDEX |
            Win32Flags.SHGFI.SHGFI_SMALLICON |
            Win32Flags.SHGFI.SHGFI_PIDL;

        public const Win32Flags.SHGFI CLargeIcon
            = Win32Flags.SHGFI.SHGFI_SYSICONINDEX |
            Win32Flags.SHGFI.SHGFI_PIDL;

        public const Win32Flags.SHGFI CCloseIcon = Win32Flags.SHGFI.SHGFI_LARGEICON;
        public const Win32Flags.SHGFI COpenIcon = Win32Flags.SHGFI.SHGFI_OPENICON;
        #endregion シェルアイコンに関するフラグ値の組み合わせ
        #region SHITEMID, ITEMIDLIST の操作関連関数

        #region CreatePIDL
        /// <summary>
        /// Allocates cb bytes of COM task memory and zero-fills them; a request for 0 becomes 2
        /// bytes, exactly one empty list's terminator. Because every byte is zeroed, callers
        /// allocate item bytes plus 2 and copy only the item bytes, leaving the trailing terminator
        /// already in place.
        /// </summary>
        public static IntPtr CreatePIDL(int cb) {
            if (cb == 0) {
                cb = CPIDL_TERMINATOR_SIZE;
            }
            IntPtr pidl = Marshal.AllocCoTaskMem(cb);
            FillChar(pidl, cb, 0);
            return pidl;
        }

        /// <summary>
        /// Forwards to the int overload after a plain cast to int.
        /// </summary>
        public static IntPtr CreatePIDL(UInt32 cb) {
            return CreatePIDL((int)cb);
        }
        #endregion CreatePIDL

        // 20100201
        // 割り当てたメモリを開放する関数
        public static void FreePIDL(IntPtr PIDL) {
            // A zero pointer is a no-op, so the failed result of another helper can be passed
            // straight in. The memory must come from CoTaskMem, as it does for CreatePIDL, Copy
            // and the PIDLs the shell returns.
            try {
                if (PIDL != IntPtr.Zero) {
                    // GlobalFreeで開放できるらしいが、 Marshal.FreeCoTaskMem を採用。
                    Marshal.FreeCoTaskMem(PIDL);
                }
            }
            catch (Exception e) {
                // アロケートしたものしか解放できない。
                // SHILに割り当てられたメモリは開放できない！
                throw e;
            }
        }

        // PIDL をデータのポインタを取得する。
        // 前詰めで c で割り当てられたメモリの内容が代入されている。
        public static IntPtr GetDataPointer(IntPtr PIDL) {
            // Skips the 2-byte size field of the first item, so the result addresses that item's
            // payload; it does not check that the item is non-empty.
            if (PIDL != IntPtr.Zero) {
                return PIDL + CPIDL_TERMINATOR_SIZE;
            }
            return IntPtr.Zero;
        }

        // 次のSHITEMに進むPIDLを取得する
        public static IntPtr GetNextItem(IntPtr PIDL) {
            // Returns zero for a zero pointer, for a terminator (size 0) and if reading the size
            // throws; otherwise adds the current item's size, so an item of 20 bytes at address A
            // is followed by the next item at A+20.
            if (PIDL == IntPtr.Zero) {
                return IntPtr.Zero;
            }

            try {
                int cb = GetItemSize(PIDL);
                if (cb == 0) {
                    return IntPtr.Zero;
                }

                return PIDL + cb;
            }
            catch {
                return IntPtr.Zero;
            }
        }

        // 先頭SHITEMの全体バイトサイズを取得する
        public static int GetItemSize(IntPtr pidl) {
            // Reads the 16-bit size field as two bytes, low byte first: bytes 0x14,0x00 give 20.
            // The size counts the field itself, so 0 marks the terminator, and a zero pointer also
            // yields 0.
            if (pidl == IntPtr.Zero) {
                return  0;
            }

            byte[] cb = new byte[CPIDL_TERMINATOR_SIZE];
            Marshal.Copy(pidl, cb, 0, CPIDL_TERMINATOR_SIZE);
            return ((cb[1] * 256) + cb[0]);
        }

        // ITEMIDLIST全体のバイトサイズを取得する
        public static int GetItemListSize(IntPtr pidl) {
            // Walks the chain by offset: size holds the bytes of all items read so far, and the
            // next size field is read at that offset until a zero one is met.
            if (pidl == IntPtr.Zero) {
                return 0;
            }

            // Trace for items of 20 and 14 bytes: size starts at 20, the field at offset 20 gives
            // 14, size becomes 34, the field at 34 is 0, and 36 is returned with the terminator.
            // An empty list yields 2.
            int size = GetItemSize(pidl);
            int sizeNext =
                Marshal.ReadByte(pidl, size) + 
                Marshal.ReadByte(pidl, size + 1) * 256;

            while (sizeNext > 0) {
                size += sizeNext;
                sizeNext =
                    Marshal.ReadByte(pidl, size) +
                    Marshal.ReadByte(pidl, size+1) * 256;
            }
            // 終端用の尻尾を加えておく
            return size + CPIDL_TERMINATOR_SIZE;
        }

        // PIDLのサイズを取得
        public static unsafe UInt32 GetSize(IntPtr PIDL) {
            // Reads size fields through a ushort pointer and steps with GetNextItem; the first
            // item's size is taken with the terminator's 2 bytes already added.
            if (PIDL == IntPtr.Zero) {
                return 0;
            }

            try {
                ushort* pUsh = (ushort*)PIDL;
                UInt32 size = (UInt32)(*pUsh) + ((UInt32)CPIDL_TERMINATOR_SIZE);

                // GetNextItem lands on the terminator, the loop adds its size of 0, then the next
                // step returns zero and ends the loop. Items of 20 and 14 bytes give 22, then 36,
                // then 36 again, the same as GetItemListSize; any exception makes the result 0.
                PIDL = GetNextItem(PIDL);
                while (PIDL != IntPtr.Zero) {
                    pUsh = (ushort*)PIDL;
                    size += (UInt32)(*pUsh);
                    PIDL = GetNextItem(PIDL);
                }

                return size;
            }
            catch {
                return 0;
            }
        }

        // PIDLから含んでいる所SHITEM数を取得する
        public static UInt32 GetItemCount(IntPtr PIDL) {
            // Counts items up to the terminator: a zero pointer or empty list gives 0, and items
            // of 20 and 14 bytes give 2.
            UInt32 cnt = 0;
            while (PIDL != IntPtr.Zero && GetItemSize(PIDL) != 0) {
                cnt++;
                PIDL = GetNextItem(PIDL);
            }
            return cnt;
        }

        // 最後の SHITEM を示す PIDL へのポインタを取得
        public static IntPtr GetLastItem(IntPtr PIDL) {
            // Keeps the start of the last item seen before the terminator. For an empty list the
            // input pointer itself, which is the terminator, comes back; a zero pointer comes back
            // unchanged.
            IntPtr pidlLast = PIDL;
            while (PIDL != IntPtr.Zero && GetItemSize(PIDL) != 0) {
                pidlLast = PIDL;
                PIDL = GetNextItem(PIDL);
            }
            return pidlLast;
        }

        // ItemIDListのコピーを取得する。
        public static IntPtr Copy(IntPtr PIDL) {
            // Allocates the full list size, terminator included, and copies every byte; the caller
            // owns the new list and frees it with FreePIDL.
            if (PIDL == IntPtr.Zero) {
                return IntPtr.Zero;
            }
            int cb = GetItemListSize(PIDL);
            IntPtr pidlOut = CreatePIDL(cb);
            if (pidlOut != IntPtr.Zero) {
                Move(PIDL, pidlOut, cb);
            }
            return pidlOut;
        }

        // PIDLの先頭SHITEMのみのコピーを取得する。
        public static IntPtr CopyOfFirstItem(IntPtr PIDL) {
            if (PIDL == IntPtr.Zero) {
                return IntPtr.Zero;
            }
            try {
                // The copy holds just the first item plus a terminator: for a 20-byte first item,
                // 22 bytes are allocated and 20 copied, the last two staying zero from CreatePIDL.
                // An empty list or any exception gives zero.
                int cb = GetItemSize(PIDL);
                if (cb == 0) {
                    return IntPtr.Zero;
                }
                IntPtr pidlOut = CreatePIDL(cb + CPIDL_TERMINATOR_SIZE);
                if (pidlOut != IntPtr.Zero) {
                    Move(PIDL, pidlOut, cb);
                    return pidlOut;
                }
                return IntPtr.Zero;
            }
            catch {
                return IntPtr.Zero;
            }
        }

        // PIDLの中の最後のSHITEMのみのコピーを取得(内部的に使用されている)
        public static IntPtr CopyOfLastItem(IntPtr pidl) {
            // For an empty list GetLastItem returns the terminator, so cb is 0 and the result is a
            // fresh 2-byte empty list; only a zero input returns zero.
            IntPtr pidlLast = GetLastItem(pidl);
            if (pidlLast == IntPtr.Zero) {
                return IntPtr.Zero;
            }
            int cb = GetItemSize(pidlLast);
            IntPtr pidlOut = CreatePIDL(cb + CPIDL_TERMINATOR_SIZE);
            Move(pidlLast, pidlOut, cb);
            return pidlOut;
        }

        // ItemIDList を結合して新しいオブジェクトを取得
        public static IntPtr Concatenate(IntPtr PIDL1, IntPtr PIDL2) {
            // When one side is zero the other side is copied, so a non-zero result is a new
            // allocation the caller frees, never one of the inputs.
            if ((PIDL1 == IntPtr.Zero) && (PIDL2 == IntPtr.Zero)) {
                return IntPtr.Zero;
            }
            if (PIDL1 == IntPtr.Zero) {
                return Copy(PIDL2);
            }
            if (PIDL2 == IntPtr.Zero) {
                return Copy(PIDL1);
            }

            // The first list contributes its items without its terminator and the second
            // contributes all its bytes including its terminator. Lists of 36 and 16 bytes give
            // cb1 34, cb2 16 and a 50-byte result; no zero-fill is needed because every byte is
            // copied over.
            int cb1 = GetItemListSize(PIDL1) - CPIDL_TERMINATOR_SIZE;
            int cb2 = GetItemListSize(PIDL2);
            IntPtr pidlOut = Marshal.AllocCoTaskMem(cb1 + cb2);
            Move(PIDL1, pidlOut, cb1);
            Move(PIDL2, pidlOut + cb1, cb2);
            return pidlOut;
        }

        // ItemIDList を結合して新しいオブジェクトを取得
        public static IntPtr Append(IntPtr pidlBase, IntPtr pidlAdd) {
            // Concatenate は必ず戻り値を返すので無条件に return
            return Concatenate(pidlBase, pidlAdd);
        }

        // 親フォルダーのフルパスPIDLを取得
        public static IntPtr GetParentPIDL(IntPtr pidlFq) {
            // A zero input returns zero.
            if (pidlFq == IntPtr.Zero) {
                return IntPtr.Zero;
            }
            IntPtr pidl = pidlFq;

            // Walks the sizes with two running offsets: cbPrev is the end of the items read so far
            // and cbPrev2 the end of all but the last. Items of 20 and 14 bytes finish with
            // cbPrev2 20 and cbPrev 34, so the parent is the first 20 bytes plus a terminator.
            int cb = Marshal.ReadByte(pidl) + Marshal.ReadByte(pidl, 1) * 256;
            int cbPrev = 0;
            int cbPrev2 = 0;
            while (cb != 0) {
                // 1ステップ前のサイズ
                cbPrev2 = cbPrev;
                // 累積サイズ
                cbPrev = cbPrev + cb;
                cb = Marshal.ReadByte(pidl, cbPrev) + Marshal.ReadByte(pidl, cbPrev + 1) * 256;
            }
            // cbPrev2 stays 0 for a list of one item or none, so those return zero rather than an
            // empty list.
            if (cbPrev2 == 0) {
                return IntPtr.Zero;
            }
            IntPtr pidlParent = CreatePIDL(cbPrev2 + CPIDL_TERMINATOR_SIZE);
            Move(pidlFq, pidlParent, cbPrev2);
            return pidlParent;
        }

        // ITEMIDLISTポインタを利用して IShellFolder.CompareIDs でアイテムを比較
        public static int ComparePIDLs(
            IShellFolder ParentIShlFldr,
            IntPtr PIDL1, IntPtr PIDL2) {

            // Passes 0 as the lParam of CompareIDs and returns the value ShellApi.GetHResultCode
            // extracts from its HRESULT; both PIDLs must be relative to ParentIShlFldr.
            return ShellApi.GetHResultCode(ParentIShlFldr.CompareIDs(0, PIDL1, PIDL2));
        }

        // 絶対ITEMIDLIST取得
        public static IntPtr GetFqPIDL(
            string FullPathName,
            out uint pchEaten,
            ref uint dwAttributes) {

            // pchEaten is preset so it is defined even when the empty-path check or an exception
            // returns early; an empty path gives zero without calling the shell.
            pchEaten = 0;
            if (FullPathName == "") {
                return IntPtr.Zero;
            }
            try {
                // dwAttributes is both input and output: its incoming value is saved here as the
                // query mask, and SHParseDisplayName writes the found attributes back through the
                // ref parameter.
                uint attributes = dwAttributes;

                IntPtr pidlFq;
                ShellApi.SHParseDisplayName(FullPathName, IntPtr.Zero,
                    out pidlFq, attributes, out dwAttributes);
                // 名前から　PIDL を取得
                pchEaten = GetItemCount(pidlFq);
                // pchEaten now holds the number of items in the parsed list. The list is new
                // CoTaskMem memory owned by the caller; any exception yields zero instead.
                return pidlFq;
            }
            catch {
                return IntPtr.Zero;
            }
        }

        // 絶対ITEMIDLIST取得
        public static IntPtr GetFqPIDL(string FullPathName) {
            // Uses an attribute mask of 0, so no attributes are queried, and discards both out
            // values.
            UInt32 pchEaten = 0;
            UInt32 dwAttributes = 0;
            return GetFqPIDL(FullPathName, out pchEaten, ref dwAttributes);
        }

        // CSIDL_ドメイン定数のオーバーロード
        public static IntPtr GetFqPIDLofSpecialFolder(
            int CSIDL_Value) {

            // The two CSIDL flag values are modifiers rather than folder ids, so they are turned
            // away before reaching the shell.
            switch (CSIDL_Value) {
            case ((int)Win32Flags.CSIDL.CSIDL_FLAG_DONT_VERIFY):
            case ((int)Win32Flags.CSIDL.CSIDL_FLAG_CREATE):
                return IntPtr.Zero;
            }

            // Only an exact S_OK hands back the PIDL; any other result or an exception gives zero.
            // A returned PIDL is caller-owned and freed with FreePIDL, as
            // GetSpecialFolderDisplayName does.
            try {
                // 絶対PIDL
                IntPtr pidlFq = IntPtr.Zero;
                // エラーチェック
                if (ShellApi.SHGetSpecialFolderLocation(
                    IntPtr.Zero, CSIDL_Value, out pidlFq) == Win32Flags.S_OK) {
                    return pidlFq;
                }
                // 取得できなかったら、戻り値が返ってくる
                return IntPtr.Zero;
            }
            catch {
                return IntPtr.Zero;
            }
        }

        // 対抗 PIDL
        public static IntPtr GetPIDL(
            IShellFolder IShlFldr,
            string wsDisplayName, out uint pchEaten, ref uint dwAttributes) {

            // A null folder or empty name is reported by throwing, unlike most helpers here, which
            // return zero. pchEaten is reset to 0 before the call, dwAttributes carries the mask
            // in and the results out, and the returned PIDL is relative to IShlFldr.
            try {
                if (IShlFldr == null) {
                    throw new Exception("IShlFldr が不正です");
                }
                if (wsDisplayName == "") {
                    throw new Exception("DisplayName が与えられていません");
                }
                pchEaten = 0;

                IntPtr pidlSF;
                IShlFldr.ParseDisplayName(IntPtr.Zero,
                    IntPtr.Zero, wsDisplayName, ref pchEaten,
                    out pidlSF, ref dwAttributes);
                return pidlSF;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // 対抗 PIDL
        public static IntPtr GetPIDL(IShellFolder IShlFldr, string wsDisplayName) {
            // Queries no attributes and discards the eaten count; exceptions from the full
            // overload pass through.
            UInt32 dwAttributes = 0;
            try {
                UInt32 pchEaten;
                return GetPIDL(IShlFldr, wsDisplayName, out pchEaten, ref dwAttributes);
            }
            catch (Exception e) {
                throw e;
            }
        }

        // PIDLを探す、見つからなかったら IntPtr.Zero
        public static IntPtr SearchPIDL(
            IShellFolder IShlFldr,
            string DisplayName) {

            // Enumerates folders, non-folders and hidden items and compares each item's display
            // name, taken with flags 0, against DisplayName with an exact, case-sensitive string
            // match.
            try {
                IEnumIDList IEidl =
                    GetIEIDL(IShlFldr, (uint)Win32Flags.SHCONTF.SHCONTF_FOLDERS |
                        (uint)Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN |
                        (uint)Win32Flags.SHCONTF.SHCONTF_NONFOLDERS);

                uint fetched = 0;
                IntPtr relativeIDList;
                // Each fetched PIDL is owned here: a match is returned and then belongs to the
                // caller, and every other one is freed before the next fetch. A name lookup that
                // throws frees that item and moves on instead of ending the search; zero means
                // nothing matched.
                while (IEidl.Next(1, out relativeIDList, ref fetched) == Win32Flags.S_OK) {
                    try {
                        string currName = GetName(IShlFldr, relativeIDList, 0);
                        if (DisplayName == currName) {
                            return relativeIDList;
                        }
                        FreePIDL(relativeIDList);
                    }
                    catch {
                        // エラーが生じたら開放
                        if (relativeIDList != IntPtr.Zero) {
                            FreePIDL(relativeIDList);
                        }
                    }
                }

                return IntPtr.Zero;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // 絶対IDLからPIDLのリストを作成する
        public static unsafe System.Collections.Generic.List<IntPtr>
            GetFqPIDLListFromFqPIDL(
                IntPtr fqPIDL) {

            // Builds one absolute PIDL per depth: entry n is the first n items of fqPIDL plus a
            // terminator. For items of 20 and 14 bytes the list holds a 22-byte copy of the first
            // item and a 36-byte copy of both.
            List<IntPtr> pidlList = new List<IntPtr>();
            IntPtr pIDL = fqPIDL;
            // テール分を引く必要はない
            int currSum = 0;
            // A zero pointer or an empty list gives an empty List.
            while (pIDL != IntPtr.Zero) {
                ushort* pUsh = (ushort*)pIDL;
                ushort currLen = *pUsh;
                if (currLen == 0) {
                    break;
                }

                // currSum is the byte length of the prefix ending with the current item; the copy
                // always starts at fqPIDL, not pIDL, so each entry is a whole prefix rather than a
                // single item. Every entry is a separate allocation the caller must free.
                currSum += currLen;
                // コピーを取得
                IntPtr pidl = CreatePIDL(currSum + CPIDL_TERMINATOR_SIZE);
                Move(fqPIDL, pidl, currSum);
                // 追加
                pidlList.Add(pidl);
                pIDL = GetNextItem(pIDL);
            }

            return pidlList;
        }
        #endregion SHITEMID, ITEMIDLIST の操作関連関数

        #region 表示名取得
        /// <summary>
        /// PIDL must be relative to IShlFldr. GetDisplayNameOf fills a STRRET, and StrRetToBSTR
        /// also gets the PIDL because a STRRET can hold an offset into that PIDL instead of a
        /// string.
        /// </summary>
        public static string GetName(IShellFolder IShlFldr, IntPtr PIDL, uint uFlags) {
            try {
                Win32Structs.STRRET stName;
                IShlFldr.GetDisplayNameOf(PIDL,
                    uFlags,
                    out stName);

                string wsName;
                ShellApi.StrRetToBSTR(ref stName, PIDL, out wsName);
                return wsName;
            }
            catch (Exception e) {
                throw e;
            }
        }
        #endregion 表示名取得

        #region パス取得
        // PIDL
        public static string GetPath(IntPtr FqPIDL) {
            try {
                // FqPIDL must be an absolute list; the buffer is sized to MAX_PATH before the call
                // fills it.
                StringBuilder sb = new StringBuilder(MAX_PATH);
                ShellApi.SHGetPathFromIDList(FqPIDL, sb);
                return sb.ToString();
            }
            catch (Exception e) {
                throw e;
            }
        }
        #endregion パス取得

        #region ファイルタイプ相関
        // ファイルタイプ名
        public static string GetTypeName(IntPtr pidlFq) {
            // SHGFI_PIDL makes SHGetFileInfo read its first argument as an absolute PIDL, and
            // SHGFI_TYPENAME asks for szTypeName, the only field read afterwards.
            uint gFlags =
                (uint)(Win32Flags.SHGFI.SHGFI_TYPENAME | Win32Flags.SHGFI.SHGFI_PIDL);

            Win32Structs.SHFILEINFO shfi = new Win32Structs.SHFILEINFO();
            try {
                uint cbShFileInfo = (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO));
                // szTypeName フィールドを取得
                ShellApi.SHGetFileInfo(pidlFq, 0, ref shfi, cbShFileInfo, gFlags);
                return shfi.szTypeName;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // ShellFolder のそのフォルダの属性を取得
        public static uint GetAttributes(
            IShellFolder IShlFldr,
            IntPtr[] PIDLs,
            uint SHGAO_rgfInOut) {

            // gfAttributes is both the mask asked for and the result, in which the shell keeps
            // only the bits that hold for every item. A null folder or empty array returns the
            // mask unchanged; an exception returns 0.
            uint gfAttributes = SHGAO_rgfInOut;
            if (IShlFldr == null || PIDLs.Length == 0) {
                return gfAttributes;
            }
            try {
                IShlFldr.GetAttributesOf((uint)PIDLs.Length,
                    PIDLs, ref gfAttributes);
                return gfAttributes;
            }
            catch {
                return 0;
            }
        }


        // ShellFolder のそのフォルダの属性を取得
        public static uint GetAttributes(IShellFolder ishfParent, IntPtr[] pidls) {
            // Default mask: the capability bits plus the ghosted, link, share, stream, slow,
            // folder and file-system bits.
            uint SHGAO_rgfInOut
                = (uint)Win32Flags.SFGAOF.SFGAO_CAPABILITYMASK |
                (uint)Win32Flags.SFGAOF.SFGAO_GHOSTED |
                (uint)Win32Flags.SFGAOF.SFGAO_LINK |
                (uint)Win32Flags.SFGAOF.SFGAO_SHARE |
                (uint)Win32Flags.SFGAOF.SFGAO_STREAM |
                (uint)Win32Flags.SFGAOF.SFGAO_ISSLOW |
                (uint)Win32Flags.SFGAOF.SFGAO_FOLDER |
                (uint)Win32Flags.SFGAOF.SFGAO_FILESYSTEM;

            return GetAttributes(ishfParent, pidls, SHGAO_rgfInOut);
        }

        // インデックス
        public static int GetIconIndex(
            IntPtr FqPIDL, int IconSize, int IconState,
            int SHGFI_uFlags, out Win32Structs.SHFILEINFO SHFI) {

            // Size, state and extra flags are ORed into one flag word, so any SHGFI value can go
            // in any of the three; the index comes from iIcon and the whole structure goes back
            // through SHFI.
            SHFI = new Win32Structs.SHFILEINFO();
            try {
                ShellApi.SHGetFileInfo(FqPIDL, 0, ref SHFI,
                    (uint)Marshal.SizeOf(SHFI),
                    (uint)(IconSize | IconState | SHGFI_uFlags));
                return SHFI.iIcon;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // インデックス
        public static int GetIconIndex(IntPtr pidlFq) {
            // Returns the item's index in the system image list, taken from iIcon.
            uint gFlags = (uint)(Win32Flags.SHGFI.SHGFI_SYSICONINDEX | Win32Flags.SHGFI.SHGFI_PIDL);
            Win32Structs.SHFILEINFO shfi = new Win32Structs.SHFILEINFO();
            try {
                uint cbShFileInfo = (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO));
                // アイコンインデックスを取得
                ShellApi.SHGetFileInfo(pidlFq, 0, ref shfi, cbShFileInfo, gFlags);
                return shfi.iIcon;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // インデックス
        public static int GetIconIndex(IntPtr pidlFq, out string typeName) {
            // Same as the previous overload but also asks for the type name, so one SHGetFileInfo
            // call yields both values.
            uint gFlags =
                (uint)(Win32Flags.SHGFI.SHGFI_SYSICONINDEX | Win32Flags.SHGFI.SHGFI_PIDL |
                    Win32Flags.SHGFI.SHGFI_TYPENAME);
            Win32Structs.SHFILEINFO shfi = new Win32Structs.SHFILEINFO();

            try {
                uint cbShFileInfo = (uint)Marshal.SizeOf(typeof(Win32Structs.SHFILEINFO));
                // アイコンインデックスを取得
                ShellApi.SHGetFileInfo(pidlFq, 0, ref shfi, cbShFileInfo, gFlags);
                typeName = shfi.szTypeName;
                return shfi.iIcon;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // アイコンのオーバーレイインデックスを返す
        // -1 だとオーバーレイなし
        public static int GetOverlayIconIdex(IShellFolder IShlFldr, IntPtr PIDL) {
            // A null folder or zero PIDL returns -1, the no-overlay value.
            if (IShlFldr == null || PIDL == IntPtr.Zero) {
                return -1;
            }

            try {
                // The cast throws if the folder does not implement IShellIconOverlay, which sends
                // control to the attribute fallback below. A successful lookup returns the shell's
                // index less one; any other result gives -1.
                IShellIconOverlay ishIconOverlay = (IShellIconOverlay)IShlFldr;
                int pIconIndex;
                if (ishIconOverlay.GetOverlayIndex(PIDL, out pIconIndex) == Win32Flags.S_OK) {
                    // 1～15 だったので
                    return --pIconIndex;
                }
                return -1;
            }
            catch {
                try {
                    // Fallback when the overlay interface is missing or fails: only the share and
                    // link bits are asked for, share maps to 0 and link to 1, share wins when both
                    // are set, and neither gives -1.
                    IntPtr[] PIDLs = { PIDL };
                    UInt32 gfAttributes = GetAttributes(IShlFldr, PIDLs, (uint)Win32Flags.SFGAOF.SFGAO_SHARE |
                        (uint)Win32Flags.SFGAOF.SFGAO_LINK);
                    if ((gfAttributes & (uint)Win32Flags.SFGAOF.SFGAO_SHARE) != 0) {
                        return 0;
                    }
                    if ((gfAttributes & (uint)Win32Flags.SFGAOF.SFGAO_LINK) != 0) {
                        return 1;
                    }
                    return -1;
                }
                catch (Exception e) {
                    throw e;
                }
            }
        }

        // 20051224
        //
        public static bool GetFindData(IShellFolder ishfParent, IntPtr pidl,
            out Win32Structs.WIN32_FIND_DATA findData) {
            // データサイズ
            int dataSize = Marshal.SizeOf(typeof(Win32Structs.WIN32_FIND_DATA));
            // メモリーの割り当て
            IntPtr pBuff = Marshal.AllocCoTaskMem(dataSize);
            // The buffer is copied into the structure even when SHGetDataFromIDList fails, so the
            // returned bool must be checked before findData is used. The finally frees the buffer
            // on every path, including when the conversion throws.
            try {
                // メソッドの呼び出し
                int hr = ShellApi.SHGetDataFromIDList(ishfParent, pidl,
                    (int)Win32Flags.SHGDFIL.SHGDFIL_FINDDATA, pBuff, dataSize);
                // 返却用構造体に変換
                findData = (Win32Structs.WIN32_FIND_DATA)Marshal.PtrToStructure(pBuff, typeof(Win32Structs.WIN32_FIND_DATA));
                return Win32Macro.Succeeded((uint)hr);
            }
            finally {
                // メモリー割り当ての開放
                Marshal.FreeCoTaskMem(pBuff);
            }
        }

        // 20051224
        // ファイルサイズと作成日時
        public static bool GetFileSizeAndCreationDateTime(IShellFolder ishfParent, IntPtr pidl,
            out DateTime dateTime, out Int64 fileSize) {
            // The outputs are preset to DateTime.MinValue and 0 so they hold defined values when
            // false is returned for null input, a failed query or an exception; pidl must be
            // relative to ishfParent.
            dateTime = DateTime.MinValue;
            fileSize = 0;
            try {
                if (ishfParent == null || pidl == IntPtr.Zero) {
                    return false;
                }
                // 構造体でデータを返す
                Win32Structs.WIN32_FIND_DATA findData = new Win32Structs.WIN32_FIND_DATA();
                if (!GetFindData(ishfParent, pidl, out findData)) {
                    return false;
                }

                // 作成日時取得
                dateTime = SHFOP.FileTimeToDateTime(findData.ftCreationTime);
                // ファイルサイズ取得
                fileSize = SHFOP.GetFileSizeFromFindData(findData);
                return true;
            }
            catch {
                return false;
            }
        }

        // 20051224
        // ファイルサイズとアクセス日時
        public static bool GetFileSizeAndLastAccessDateTime(IShellFolder ishfParent, IntPtr pidl,
            out DateTime dateTime, out Int64 fileSize) {
            // Same flow as the creation-time variant, reading ftLastAccessTime instead.
            dateTime = DateTime.MinValue;
            fileSize = 0;
            try {
                if (ishfParent == null || pidl == IntPtr.Zero) {
                    return false;
                }
                // 構造体でデータを返す
                Win32Structs.WIN32_FIND_DATA findData = new Win32Structs.WIN32_FIND_DATA();

                if (!GetFindData(ishfParent, pidl, out findData)) {
                    return false;
                }

                // アクセス日時
                dateTime = SHFOP.FileTimeToDateTime(findData.ftLastAccessTime);
                // ファイルサイズ取得
                fileSize = SHFOP.GetFileSizeFromFindData(findData);
                return true;
            }
            catch {
                return false;
            }
        }

        // 20051224
        // ファイルサイズと更新日時
        public static bool GetFileSizeAndLastWriteDateTime(IShellFolder ishfParent, IntPtr pidl,
            out DateTime dateTime, out Int64 fileSize) {
            // Same flow again, reading ftLastWriteTime.
            dateTime = DateTime.MinValue;
            fileSize = 0;
            try {
                if (ishfParent == null || pidl == IntPtr.Zero) {
                    return false;
                }
                // 構造体でデータを返す
                Win32Structs.WIN32_FIND_DATA findData = new Win32Structs.WIN32_FIND_DATA();
                if (!GetFindData(ishfParent, pidl, out findData)) {
                    return false;
                }

                // 更新日時取得
                dateTime = SHFOP.FileTimeToDateTime(findData.ftLastWriteTime);
                // ファイルサイズ取得
                fileSize = SHFOP.GetFileSizeFromFindData(findData);
                return true;
            }
            catch {
                return false;
            }
        }

        // 20051224
        // ファイルサイズと日時
        public static bool GetFileSizeAndDateTime(IShellFolder ishfParent, IntPtr pidl,
            out DateTime dtCreation, out DateTime dtLastAccess, out DateTime dtLastWrite, out Int64 fileSize) {
            // Reads all three times and the size from one WIN32_FIND_DATA query; a false result
            // from null input or a failed query leaves every output at its default.
            dtCreation = DateTime.MinValue;
            dtLastAccess = DateTime.MinValue;
            dtLastWrite = DateTime.MinValue;
            fileSize = 0;
            try {
                if (ishfParent == null || pidl == IntPtr.Zero) {
                    return false;
                }
                // 構造体でデータを返す
                Win32Structs.WIN32_FIND_DATA findData = new Win32Structs.WIN32_FIND_DATA();

                if (!GetFindData(ishfParent, pidl, out findData)) {
                    return false;
                }

                // 作成日時取得
                dtCreation = SHFOP.FileTimeToDateTime(findData.ftCreationTime);
                // アクセス日時
                dtLastAccess = SHFOP.FileTimeToDateTime(findData.ftLastAccessTime);
                // 更新日時取得
                dtLastWrite = SHFOP.FileTimeToDateTime(findData.ftLastWriteTime);
                // ファイルサイズ取得
                fileSize = SHFOP.GetFileSizeFromFindData(findData);
                return true;
            }
            catch {
                return false;
            }
        }
        #endregion ファイルタイプ相関

        #region 名前セット
        // 20080323 --- ファイル名変更
        public static bool SetName(IShellFolder IShlFldr, ref IntPtr PIDL, uint uFlags, string NewName) {
            // A null folder, zero PIDL or empty name returns false without calling the shell.
            if (IShlFldr == null || PIDL == IntPtr.Zero || NewName == "") {
                return false;
            }

            // On success PIDL is replaced by the new relative PIDL from SetNameOf and the old
            // pointer is not freed here, so a caller that owns it must keep its own copy to free
            // it. If SetNameOf throws, the original pointer is put back and false returned.
            IntPtr pidlOld = PIDL;
            try {
                IShlFldr.SetNameOf(IntPtr.Zero,
                    PIDL,
                    NewName,
                    uFlags,
                    out PIDL);
                return true;
            }
            catch {
                PIDL = pidlOld;
                return false;
            }
        }
        #endregion 名前セット

        #region IEnumIDList
        public static IEnumIDList GetIEIDL(IShellFolder IShlFldr,
            uint grfFlags) {
            // A null folder returns null instead of throwing.
            if (IShlFldr == null) {
                return null;
            }

            // grfFlags is the SHCONTF mask handed to EnumObjects with no owner window; exceptions
            // from enumeration or wrapping propagate to the caller.
            try {
                // ユーザー用オブジェクト（インターフェイス）
                IntPtr ptr = IntPtr.Zero;
                // ユーザー用オブジェクト（インターフェイス）を属性にしたコンテナをセット
                IShlFldr.EnumObjects(IntPtr.Zero, grfFlags, out ptr);
                // ユーザー用オブジェクトを IEnumIDList にコンバート
                IEnumIDList ieIDList = (IEnumIDList)Marshal.GetTypedObjectForIUnknown(ptr, ShellFunctions.GetEnumIDListType());
                // The wrapper holds its own reference, so the one EnumObjects handed out is released.
                Marshal.Release(ptr);
                return ieIDList;
            }
            catch (Exception e) {
                throw e;
            }
        }
        #endregion IEnumIDList

        #region IShellFolder
        // ユーザー用オブジェクト（ユーザー用フォルダー）をバインド（紐づけ）する
        public static IShellFolder GetIShlFldr(
            IShellFolder ParentIShlFldr, IntPtr PIDL) {
            // A null folder or zero PIDL returns null. Otherwise the child named by the relative
            // PIDL is bound as a new IShellFolder with no bind context, and failures propagate as
            // exceptions.
            if (ParentIShlFldr == null || PIDL == IntPtr.Zero) {
                return null;
            }
            try {
                // ユーザー用オブジェクト（インターフェイス）
                IntPtr iuObjPtr = IntPtr.Zero;
                IntPtr pbcReserved = IntPtr.Zero;

                //　この PIDL に紐づけたいGUIDは IID_IShellFolder
                Guid iidIShlFld = ShellGUIDs.IID_IShellFolder;

                // ディスプレイネームからPIDL を取得
                ParentIShlFldr.BindToObject(PIDL, pbcReserved, ref iidIShlFld, out iuObjPtr);
                return (IShellFolder)Marshal.GetTypedObjectForIUnknown(iuObjPtr, ShellFunctions.GetShellFolderType());
            }
            catch (Exception e) {
                throw e;
            }

        }


        /// <summary>
        /// Resolves the path to an absolute PIDL, then binds to the folder that holds its last
        /// item.
        /// </summary>
        public static IShellFolder GetParentIShlFldr(string fullPath, out IntPtr relativePIDL) {
            IntPtr pidlFq = GetFqPIDL(fullPath);
            try {
                IntPtr ppidl = IntPtr.Zero; // ユーザー用オブジェクト
                IntPtr iUnknown;
                // SHBindToParent returns a pointer into pidlFq, not a separate allocation, and
                // pidlFq is freed in the finally, so the relative PIDL must be copied first. The
                // copy is caller-owned; on failure relativePIDL is zero and null is returned.
                int hr = ShellApi.SHBindToParent(pidlFq, ShellGUIDs.IID_IShellFolder, out iUnknown, out ppidl);
                if (Win32Macro.Succeeded((uint)hr)) {
                    // コピーを取得
                    relativePIDL = Copy(ppidl);
                    return (IShellFolder)Marshal.GetTypedObjectForIUnknown(iUnknown, ShellFunctions.GetShellFolderType());
                }
                else {
                    relativePIDL = IntPtr.Zero;
                    return null;
                }
            }
            finally {
                FreePIDL(pidlFq);
            }
        }

        /// <summary>
        /// 親 IShellFolder を取得する
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="relativePIDL"></param>
        /// <returns></returns>
        public static IShellFolder GetParentIShellFolder(string fullPath, out IntPtr relativePIDL) {
            // Alias for GetParentIShlFldr; relativePIDL is an independent copy the caller frees.
            return GetParentIShlFldr(fullPath, out relativePIDL);
        }

        /// <summary>
        /// 親 IShellFolder を取得する
        /// </summary>
        /// <param name="fqPIDL"></param>
        /// <param name="relativePIDL"></param>
        /// <returns></returns>
        public static IShellFolder GetParentIShellFolder(IntPtr fqPIDL, out IntPtr relativePIDL) {
            try {
                IntPtr iUnknown;

                // Unlike the path overload, relativePIDL is not copied: it points inside fqPIDL,
                // stays valid only while fqPIDL lives and must not be freed on its own. Failure or
                // an exception returns null with relativePIDL zero.
                int hr = ShellApi.SHBindToParent(fqPIDL, ShellGUIDs.IID_IShellFolder, out iUnknown, out relativePIDL);
                if (Win32Macro.Succeeded((uint)hr)) {
                    return (IShellFolder)Marshal.GetTypedObjectForIUnknown(iUnknown, ShellFunctions.GetShellFolderType());
                }
                else {
                    relativePIDL = IntPtr.Zero;
                    return null;
                }
            }
            catch {
                relativePIDL = IntPtr.Zero;
                return null;
            }
        }

        // コンテナのユーザー用オブジェクト取得
        public static IUnknown GetUIObject(IShellFolder IShlFldr,
            int ItemCount, ref IntPtr[] PIDLs, Guid riid) {
            // Throws for a null folder or an empty array. PIDLs[0] is passed by reference so the
            // shell gets the address of the array's first element; ItemCount says how many entries
            // it reads and must not exceed the array length, and riid picks the interface returned
            // in iuOut.
            try {
                if (IShlFldr == null) {
                    throw new Exception("IShlFldr が不正です");
                }
                if (PIDLs.Length == 0) {
                    throw new Exception("PIDLs が不正です");
                }

                IUnknown iuOut = null;
                int rgfReserved = 0;
                IShlFldr.GetUIObjectOf(IntPtr.Zero, ItemCount,
                    ref PIDLs[0], ref riid, out rgfReserved, ref iuOut);
                return iuOut;
            }
            catch (Exception e) {
                throw e;
            }
        }

        // ユーザー用オブジェクトビューを作成
        public static IUnknown CreateViewObject(IntPtr hwndOwner,
            IShellFolder ishfCurr, Guid riid) {
            // A null folder throws before any shell call; the view object for riid is wrapped as a
            // plain IUnknown.
            if (ishfCurr == null) {
                throw new Exception("ishfCurr が不正です。");
            }
            try {
                IntPtr ppv;
                ishfCurr.CreateViewObject(hwndOwner, ref riid, out ppv);
                return (IUnknown)Marshal.GetObjectForIUnknown(ppv);
            }
            catch (Exception e) {
                throw e;
            }
        }

        // ユーザー用オブジェクトビューを作成
        public static IShellView CreateViewObject(IntPtr hwndOwner,
            IShellFolder ishfCurr) {
            // Same as the previous overload but fixed to IID_IShellView and wrapped as the typed
            // IShellView interface.
            if (ishfCurr == null) {
                throw new Exception("ishfCurr が不正です。");
            }
            try {
                Guid riid = ShellGUIDs.IID_IShellView;
                IntPtr ppv;
                ishfCurr.CreateViewObject(hwndOwner, ref riid, out ppv);
                return (IShellView)Marshal.GetTypedObjectForIUnknown(ppv,
                    ShellFunctions.GetShellViewType());
            }
            catch (Exception e) {
                throw e;
            }
        }
        #endregion IShellFolder

        #region Memory Move
        // CoTaskMemAlloc("Winbase.h") の戻りポインタ
        // ビットコピー

        public unsafe static void Move(byte* pSource, byte* pDest, Int32 count) {
            // Zero pointers, a non-positive count or identical addresses do nothing. The copy
            // direction is chosen so overlapping ranges come out intact, as memmove does.
            if (pSource == (void*)IntPtr.Zero || pDest == (void*)IntPtr.Zero || count <= 0) {
                return;
            }
            if (pDest == pSource) {
                return;
            }
            // When the destination lies above the source, copying from the end reads each byte
            // before it is overwritten: moving 4 bytes from 100 to 102 forward would overwrite
            // bytes 102 and 103 before reading them. Otherwise a forward copy has the same
            // property.
            if (pDest > pSource) {
                // 逆順でないとだめ
                for (int i = count - 1; i >= 0; --i) {
                    pDest[i] = pSource[i];
                }
            }
            else {
                for (int i = 0; i < count; ++i) {
                    pDest[i] = pSource[i];
                }
            }
        }

        /// <summary>
        /// Byte-by-byte IntPtr form of the same overlap-aware copy; the addresses are compared as
        /// unsigned values so high addresses order correctly.
        /// </summary>
        public static void Move(IntPtr source, IntPtr dest, int count) {
            if (source == IntPtr.Zero || dest == IntPtr.Zero || count <= 0) {
                return;
            }
            if (dest == source) {
                return;
            }
            byte b;
            if ((ulong)(long)dest > (ulong)(long)source) {
                for (int i = count - 1; i >= 0; --i) {
                    b = Marshal.ReadByte(source, i);
                    Marshal.WriteByte(dest, i, b);
                }
            }
            else {
                for (int i = 0; i < count; ++i) {
                    b = Marshal.ReadByte(source, i);
                    Marshal.WriteByte(dest, i, b);
                }
            }
        }

        /// <summary>
        /// Copies from the start of both arrays: count is clamped to the source length, and if the
        /// destination is still too short nothing is copied and no error is raised. A 10-byte
        /// source, 5-byte destination and count 8 copy nothing; a 3-byte source with count 8 copies
        /// 3 bytes.
        /// </summary>
        public static void Move(byte[] source, byte[] dest, int count) {
            if (source.Length < count) {
                count = source.Length;
            }
            if (dest.Length < count) {
                return;
            }
            Array.Copy(source, dest, count);
        }

        /// <summary>
        /// Writes only the low byte of value, so character codes above 255 lose their high bits.
        /// </summary>
        public static void FillChar(IntPtr dest, int count, char value) {
            FillChar(dest, count, (byte)value);
        }

        /// <summary>
        /// Writes count bytes from the end backward with no bounds check, so dest must own at least
        /// count bytes.
        /// </summary>
        public static void FillChar(IntPtr dest, int count, byte value) {
            for (int i = count - 1; i >= 0; --i) {
                Marshal.WriteByte(dest, i, value);
            }
        }

        /// <summary>
        /// Throws when count exceeds the array length instead of clamping.
        /// </summary>
        public static void FillChar(byte[] dest, int count, byte value) {
            int len = dest.Length;
            if (len < count) {
                throw new Exception("count が不正です。");
            }

            for (int i = count - 1; i >= 0; --i) {
                dest[i] = value;
            }
        }
        #endregion Memory Move

        #region IUnknown 参照カウント管理
        // 参照カウントのインクリメント
        public static Int32 AddRefInterface(object obj, Type t) {
            // Gets obj's COM interface pointer for type t and passes it to Marshal.AddRef,
            // returning the count that AddRef reports.
            IntPtr punk = Marshal.GetComInterfaceForObject(obj, t);
            return Marshal.AddRef(punk);
        }

        // 参照カウントのデクリメント
        public static Int32 ReleaseInterface(object obj, Type t) {
            // Same lookup, then Marshal.Release, returning the count that Release reports.
            IntPtr punk = Marshal.GetComInterfaceForObject(obj, t);
            return Marshal.Release(punk);
        }
        #endregion IUnknown 参照カウント管理

        #region IntPtrの0ETCの最後尾終端として扱う配列のConvert
        public static byte[] GetByteArray(IntPtr pidl) {
            // size includes the terminator, so the array is a complete list that
            // GetPidlFromByteArray can turn back into memory; a zero pointer gives size 0 and a
            // two-byte empty list instead.
            int size = GetItemListSize(pidl);

            byte[] data;
            if (size > 0) {
                data = new byte[size];
                Marshal.Copy(pidl, data, 0, size);
            }
            else {
                // PIDL のテール分から0,0を数値配列にいれる
                data = new byte[CPIDL_TERMINATOR_SIZE];
                data[0] = 0;
                data[1] = 0;
            }

            return data;
        }

        /// <summary>
        /// Copies the bytes as they are into new CoTaskMem memory the caller frees with FreePIDL;
        /// no terminator is added, so the array must already end with one. An empty array throws.
        /// </summary>
        public static IntPtr GetPidlFromByteArray(byte[] source) {
            IntPtr pidl = IntPtr.Zero;
            int len = source.Length;
            if (len == 0) {
                throw new Exception("source が不正です。");
            }

            // (void*)ポインタを取得
            pidl = Marshal.AllocCoTaskMem(len);
            // 配列をポインタにコピー
            Marshal.Copy(source, 0, pidl, len);
            return pidl;
        }
        #endregion IntPtrの0ETCの最後尾終端として扱う配列のConvert


        // ItemIDList を連結して新しい配列を作成する
        // 第1引数の配列には尻尾の0,0が含まれている事が条件
        public static byte[] ConcatIDLByteArray(byte[] ba1, byte[] ba2) {

            // Both arrays must hold at least a terminator. The first array's last two bytes are
            // dropped and the second follows in full, so 36 and 16 bytes give 50: offsets 0 to 33
            // from the first and 34 to 49 from the second.
            if (ba1.Length < CPIDL_TERMINATOR_SIZE || ba2.Length < CPIDL_TERMINATOR_SIZE) {
                throw new Exception("");
            }

            // 第1引数ITEMIDLISTの末尾の0,0を除いた分が足りない
            byte[] ret = new byte[ba1.Length + ba2.Length - CPIDL_TERMINATOR_SIZE];
            Array.Copy(ba1, ret, ba1.Length - CPIDL_TERMINATOR_SIZE);
            // 第2引数は算出したオフセットに入れる
            Array.Copy(ba2, 0, ret, ba1.Length - CPIDL_TERMINATOR_SIZE, ba2.Length);
            return ret;
        }

        // 特殊フォルダのパス情報を得る
        public static string GetSpecialFolderPath(Win32Flags.CSIDL csidl) {
            // Fills a MAX_PATH buffer without creating the folder; a result that
            // Win32Macro.Succeeded rejects, or any exception, gives an empty string.
            try {
                StringBuilder sbSpecialFolderPath = new StringBuilder(MAX_PATH);
                int hr = ShellApi.SHGetSpecialFolderPath(IntPtr.Zero, sbSpecialFolderPath, (int)csidl, false);
                if (Win32Macro.Succeeded((uint)hr)) {
                    return sbSpecialFolderPath.ToString();
                }
                else {
                    return "";
                }
            }
            catch {
                return "";
            }
        }


        // 特殊フォルダの表示名を取得する
        public static string GetSpecialFolderDisplayName(Win32Flags.CSIDL csidl, Win32Flags.SHGDN shgdn) {
            // The flag values are turned away here as in GetFqPIDLofSpecialFolder.
            switch (csidl) {
            case Win32Flags.CSIDL.CSIDL_FLAG_DONT_VERIFY:
            case Win32Flags.CSIDL.CSIDL_FLAG_CREATE:
                return "";
            }
            IntPtr fqPIDL = GetFqPIDLofSpecialFolder((int)csidl);
            if (fqPIDL == IntPtr.Zero) {
                return "";
            }

            // The relative PIDL points inside fqPIDL, so the name is read before the outer finally
            // frees fqPIDL; the inner finally releases the parent folder after the read, even when
            // GetName throws.
            try {
                // 親 IShlFldr もしくは JunctionShlFldrとして使用
                // これは解放する必要がある
                IntPtr relativePIDL;
                IShellFolder IShlFldr = GetParentIShellFolder(fqPIDL, out relativePIDL);
                if (IShlFldr == null) {
                    return "";
                }
                try {
                    return GetName(IShlFldr, relativePIDL, (uint)shgdn);
                }
                finally {
                    Marshal.ReleaseComObject(IShlFldr);
                }
            }
            finally {
                FreePIDL(fqPIDL);
            }
        }

        // 特殊フォルダの表示名を取得する
        public static string GetSpecialFolderDisplayName(Win32Flags.CSIDL csidl) {
            return GetSpecialFolderDisplayName(csidl, Win32Flags.SHGDN.SHGDN_NORMAL);
        }

        // 特別なディスプレイネームがあるかどうか調べる
        public static bool SearchSpFolderDisplayName(string displayName, out ArrayList spFolderInfoArray) {
            // Checks every CSIDL value, binding and naming each in turn, and adds a
            // SpecialFolderInfo for each value whose normal display name equals displayName, so
            // several entries can match. Values that cannot be resolved give an empty name, so an
            // empty displayName matches every one of them.
            bool retValue = false;
            spFolderInfoArray = new ArrayList();
            Win32Flags.CSIDL[] csidls = (Win32Flags.CSIDL[])Enum.GetValues(typeof(Win32Flags.CSIDL));
            foreach (Win32Flags.CSIDL csidl in csidls) {
                if (displayName == GetSpecialFolderDisplayName(csidl)) {
                    spFolderInfoArray.Add(
                        new SpecialFolderInfo(csidl, Win32Flags.SHGDN.SHGDN_NORMAL));
                    retValue = true;
                }
            }
            return retValue;
        }

        #region SpecialFolderInfo クラス

        /// <summary>
        /// Describes one special folder by CSIDL and display-name flags, resolving its PIDLs,
        /// folders and name through QueryAttribute on first use.
        /// </summary>
        public class SpecialFolderInfo {
            private string _displayName = "";
            private string _csidlName = "";
            private string _folderPath = "";
            /// <summary>
            /// Absolute PIDL owned by this object and freed in the finalizer.
            /// </summary>
            private IntPtr _fqPidl = IntPtr.Zero;
            /// <summary>
            /// Points inside _fqPidl as returned by SHBindToParent, so it is never freed on its
            /// own.
            /// </summary>
            private IntPtr _relativePidl = IntPtr.Zero;
            private Win32Flags.CSIDL _csidl;
            private IShellFolder _ishfParent;
            /// <summary>
            /// The same object as _ishfParent for the desktop; otherwise a separate binding.
            /// </summary>
            private IShellFolder _ishfCurr;
            private Win32Flags.SHGDN _shgdn;
            /// <summary>
            /// Set once a path lookup has failed, so FolderPath does not ask again.
            /// </summary>
            private bool _isNotPath = false;
            /// <summary>
            /// Set only after a full query succeeds; a failed lookup leaves it false so later
            /// property reads try again.
            /// </summary>
            private bool _isInit = false;

            // 最後の処理
            private void QueryAttribute() {
                // An initialised object returns at once, so after success the shell is asked only
                // once.
                if (_isInit) {
                    return;
                }

                // If the folder cannot be located the fields are cleared and _isInit stays false,
                // so the next property read repeats the lookup.
                _fqPidl = GetFqPIDLofSpecialFolder((int)_csidl);
                if (_fqPidl == IntPtr.Zero) {
                    _ishfParent = null;
                    _displayName = "";

                    return;
                }

                _ishfParent = GetParentIShellFolder(_fqPidl, out _relativePidl);

                if (_ishfParent == null || _relativePidl == IntPtr.Zero) {
                    _ishfCurr = null;
                }
                else {
                    // The desktop folder object is reused as its own folder instead of binding a
                    // child; the finalizer checks for this so the shared object is released once.
                    _ishfCurr = (_csidl == Win32Flags.CSIDL.CSIDL_DESKTOP)
                        ? _ishfParent
                        : GetIShlFldr(_ishfParent, _relativePidl);
                }
                _displayName = GetName(_ishfParent, _relativePidl, (uint)_shgdn);

                _isInit = true;
            }

            public string DisplayName {
                get {
                    // An empty name triggers the query, so a folder whose name stays empty is
                    // queried on every read.
                    if (_displayName == "") {
                        QueryAttribute();
                    }
                    return _displayName;
                }
            }

            public string CSIDLName {
                get {
                    // Enum.GetName gives null for a value with no name; the empty-string check
                    // then fails on later reads and null keeps being returned.
                    if (_csidlName == "") {
                        _csidlName = Enum.GetName(typeof(Win32Flags.CSIDL), _csidl);
                    }
                    return _csidlName;
                }
            }

            public Win32Flags.CSIDL CSIDLValue {
                get {
                    return _csidl;
                }
            }

            public string FolderPath {
                get {
                    // Looks the path up once; an empty result sets _isNotPath so later reads
                    // return the empty string without another lookup.
                    if (_folderPath == "" && !_isNotPath) {
                        _folderPath = GetSpecialFolderPath(_csidl);
                        _isNotPath = (_folderPath == "");
                    }
                    return _folderPath;
                }
            }

            public IntPtr FqPIDL {
                get {
                    // A zero value triggers QueryAttribute, which can leave it zero when the
                    // folder cannot be located.
                    if (_fqPidl == IntPtr.Zero) {
                        QueryAttribute();
                    }
                    return _fqPidl;
                }
            }

            public IntPtr RelativePIDL {
                get {
                    if (_relativePidl == IntPtr.Zero) {
                        QueryAttribute();
                    }
                    return _relativePidl;
                }
            }

            public IShellFolder IShfParent {
                get {
                    if (_ishfParent == null) {
                        QueryAttribute();
                    }
                    return _ishfParent;
                }
            }

            public IShellFolder IShf {
                get {
                    // Queries only while neither folder is resolved; a resolved parent with no
                    // current folder returns null without asking again.
                    if (_ishfParent == null && _ishfCurr == null) {
                        QueryAttribute();
                    }
                    return _ishfCurr;
                }
            }

            /// <summary>
            /// Only stores the inputs; nothing is resolved until a property needs it.
            /// </summary>
            public SpecialFolderInfo(Win32Flags.CSIDL csidl, Win32Flags.SHGDN shgdn) {
                _csidl = csidl;
                _shgdn = shgdn;
            }

            public SpecialFolderInfo(Win32Flags.CSIDL csidl) :
                this(csidl, Win32Flags.SHGDN.SHGDN_NORMAL) {
            }


            /// <summary>
            /// Defaults to the desktop with normal display names.
            /// </summary>
            public SpecialFolderInfo() :
                this(Win32Flags.CSIDL.CSIDL_DESKTOP, Win32Flags.SHGDN.SHGDN_NORMAL) {
            }
            // モニカはすべて Release しないといけないので
            ~SpecialFolderInfo() {
                // Frees the absolute list, which also ends _relativePidl because it points inside,
                // then releases the current folder unless it is the parent, and the parent last,
                // so the shared desktop object is released once.
                if (_fqPidl != IntPtr.Zero) {
                    FreePIDL(_fqPidl);
                    _fqPidl = IntPtr.Zero;
                }
                if (_ishfCurr != null && _ishfCurr != _ishfParent) {
                    Marshal.ReleaseComObject(_ishfCurr);
                    _ishfCurr = null;
                }
                if (_ishfParent != null) {
                    Marshal.ReleaseComObject(_ishfParent);
                    _ishfParent = null;
                }
            }

        }
        #endregion SpecialFolderInfo クラス
    }
}
