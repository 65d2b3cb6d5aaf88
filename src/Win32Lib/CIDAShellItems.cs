/*
 * Wraps a Shell IDList Array (CIDA) block: a 32-bit item count, then 32-bit byte offsets, each
 * measured from the start of the block, to the folder PIDL and then to each item PIDL. The block
 * comes either from a raw pointer, which is only read and never freed, or from an IDataObject. In
 * that case getHglb fetches and locks the HGLOBAL and keeps the STGMEDIUM, so processFreeNeeded
 * can unlock and release it on Dispose or finalization. initOffset must run after hGlb is set,
 * because getPIDL reads offsets at pOffset and adds them to hGlb.
 */
using System;
using System.Runtime.InteropServices;

namespace Torridex.Win32Lib
{
    /// <summary>
    /// メンバ名 = cidl ; cidl = CShellItemIDListArray
    /// </summary>
    public class CIDAShellItems : IDisposable
    {
        /// <summary>IDataObject.GetData で得たポインタのうち、timdに格納されたハンドル</summary>
        private IntPtr hGlb;

        /// <summary>IDataObject.GetData で得たポインタのうち、offsetを加算する元のポインタ</summary>
        private IntPtr pOffset;

        /// <summary>メモリのフリーが必要なオブジェクトかを表す</summary>
        private bool freeNeeded;

        /// <summary>IDataObject.GetData で得たデータ</summary>
        private Win32Structs.STGMEDIUM stgm;

        /// <summary>
        /// ファイルアイテムPIDLの数。
        /// つまり、格納されたPIDLの数 - 1。
        /// </summary>
        public Int32 Count { get { return Marshal.ReadInt32(hGlb); } }

        /// <summary>フォルダPIDL。</summary>
        public IntPtr fqPIDLFolder { get { return this[0]; } }

        /// <summary>指定インデックスのファイルアイテムPIDL</summary>
        /// <param name="i">番号（1以上）</param>
        /// <returns>指定インデックスのファイルアイテムPIDL。見つからなければ０</returns>
        public IntPtr this[int i] { get { return getPIDL(i); } }

        /// <summary>IDataObjectからHGLOBALを取得する。</summary>
        /// <param name="dataSrc">ドラッグアンドドロップのデータ</param>
        /// <returns>HGLOBALのハンドルが得られればそのハンドル、できなければNULL</returns>
        private IntPtr getHglb(IDataObject dataSrc)
        {
            // Registering by name returns the same format id for the same name in any process, so
            // this id matches the one the drag source used.
            uint cf = Win32Api.RegisterClipboardFormat("Shell IDList Array");
            Win32Structs.FORMATETC fmte = new Win32Structs.FORMATETC
                {
                    cfFormat = cf,
                    ptd = IntPtr.Zero,
                    dwAspect = Win32Flags.DVASPECT.DVASPECT_CONTENT,
                    lindex = -1,
                    tymed = Win32Flags.TYMED.TYMED_HGLOBAL
                };

            // Kept in a field rather than a local because processFreeNeeded later releases this
            // same medium.
            stgm = new Win32Structs.STGMEDIUM();

            // Availability is checked first, so a source without this format fails with its own
            // message before GetData is tried.
            uint hr = dataSrc.QueryGetData(ref fmte);
            if (Win32Macro.Failed(hr))
            {
                throw new Exception("IDataObject.QueryGetData failed.");
            }

            hr = dataSrc.GetData(ref fmte, ref stgm);
            if (Win32Macro.Failed(hr))
            {
                throw new Exception("IDataObject.GetData failed.");
            }

            // The locked pointer, not the handle, becomes hGlb, and it stays locked until
            // processFreeNeeded runs.
            return Win32Api.GlobalLock(stgm.hGlobal);
        }

        /// <summary>ポインタを初期化する。</summary>
        private void initOffset()
        {
            // HGLOBALはオフセットを加算して計算する。
            // オフセットは「pCIDA からの相対位置。UINTで指定。」
            // pCIDA から 4 バイト目ポインタの指す先がオフセットだから、
            // HGLOBALとして扱う時は、pCIDA + 4 をポインタにする。
            pOffset = hGlb + 4;
        }

        /// <summary>ファイルアイテムPIDLへのポインタを返す。</summary>
        /// <param name="i">ファイルアイテムのインデックス</param>
        /// <returns>ポインタが取得できればそのポインタ。そうでなければNULL。</returns>
        private IntPtr getPIDL(int i)
        {
            // Index 0 is the folder and 1..Count are the items, so Count itself is a valid index.
            // For example, with Count 2, i = 2 reads the offset at hGlb + 4 + 8 = hGlb + 12.
            if ((0 <= i) && (i <= this.Count))
            {
                // Each entry in the offset array is 4 bytes and relative to the start of the
                // block, so entry i is read at pOffset + 4*i and added to hGlb.
                IntPtr pidl = hGlb + Marshal.ReadInt32(pOffset, 4 * i);

                // A zero first 16-bit size field means an empty ID list, which is reported as
                // IntPtr.Zero just like an out-of-range index.
                if (Marshal.ReadInt16(pidl) != 0)
                {
                    return pidl;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 指定インデックスの完全修飾PIDLを返す。
        /// </summary>
        public IntPtr GetFqPIDL(int i)
        {
            // Same range as getPIDL: 0 for the folder, 1..Count for the items, anything else gives
            // IntPtr.Zero.
            if (i < 0 || i > Count)
            {
                return IntPtr.Zero;
            }
            if (i == 0)
            {
                // Index 0 is already the full folder PIDL, so it is copied rather than joined with
                // itself.
                return ItemIDListManager.Copy(this[0]);
            }
            // Item PIDLs are relative to the folder, so joining the folder and item lists gives
            // the absolute list.
            return ItemIDListManager.Concatenate(this[0], this[i]);
        }

        #region IDisposable のメンバ

        /// <summary>IDataObjectから取得したメモリを開放する。</summary>
        private void processFreeNeeded()
        {
            // Only the IDataObject constructor sets the flag, and clearing it here makes any
            // repeated call do nothing.
            if (freeNeeded)
            {
                // Unlocking comes before ReleaseStgMedium, which frees the memory behind the
                // locked pointer.
                Win32Api.GlobalUnlock(hGlb);
                Win32Api.ReleaseStgMedium(ref stgm);
                freeNeeded = false;
            }
        }

#pragma warning disable 628
        /// <summary>テストからのアクセス以外は禁止する。</summary>
        internal CIDAShellItems() : this(IntPtr.Zero) { }
#pragma warning restore 628

        /// <summary>
        /// pidl配列のポインタから初期化する。
        /// メモリのフリーを行わないため、長期保持してはいけない。
        /// </summary>
        /// <param name="pCIDA">pidl配列のポインタ</param>
        public CIDAShellItems(IntPtr pCIDA)
        {
            if (IntPtr.Zero.Equals(pCIDA))
            {
                throw new Exception("pCIDA が不正です。");
            }
            // The block is borrowed: freeNeeded stays false, so Dispose and the finalizer leave
            // its memory alone.
            this.hGlb = pCIDA;
            initOffset();
        }

        /// <summary>
        /// IDataObjectからデータを取得し初期化する。
        /// Disposeによるメモリのフリーを行うため、必ずDisposeを呼ぶこと。
        /// </summary>
        public CIDAShellItems(IDataObject idataObj)
        {
            if (idataObj == null)
            {
                throw new Exception("idataObj が不正です。");
            }
            this.hGlb = getHglb(idataObj);
            // Set only after getHglb returns; if it throws, the flag stays false and the finalizer
            // frees nothing.
            this.freeNeeded = true;
            initOffset();
        }

        /// <summary>finalizer。Disposeとやっていることは同じ。</summary>
        ~CIDAShellItems()
        {
            processFreeNeeded();
        }

        /// <summary>オブジェクトのDispose処理。</summary>
        public void Dispose()
        {
            processFreeNeeded();
            // The memory is already released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
