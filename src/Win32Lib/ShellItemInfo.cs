/*
 * Plain field holders for shell items and folders, with no behavior of their own. The values -1,
 * empty strings, DateTime.MinValue and IntPtr.Zero mark data not yet filled in, and HasTypeName
 * records whether TypeName has been looked up yet.
 */
using System;

namespace Torridex.Win32Lib
{
    /// <summary>ファイル/フォルダ管理を補助するクラス。</summary>
    class ShellItemInfo
    {
        /// <summary>属性値</summary>
        public uint Attributes;
        /// <summary>追加した時の位置</summary>
        public int Index = -1;
        /// <summary>表示文字列</summary>
        public string DisplayName = "";
        /// <summary>親フォルダ</summary>
        public IShellFolder ShellFolder;
        /// <summary>親フォルダからの相対PIDL</summary>
        public IntPtr RelativePidl = IntPtr.Zero;
        /// <summary>フルパスのPIDL</summary>
        public IntPtr AbsolutePidl = IntPtr.Zero;
        /// <summary>種類を取得済みかどうか</summary>
        public bool HasTypeName = false;
        /// <summary>サイズ</summary>
        public long Size = -1;
        /// <summary>サイズの表示文字列</summary>
        public string SizeText = "";
        /// <summary>更新日時</summary>
        public DateTime ModifiedTime = DateTime.MinValue;
        /// <summary>更新日時の表示文字列</summary>
        public string ModifiedTimeText = "";
        /// <summary>種類</summary>
        public string TypeName = "";
        /// <summary>アイコンインデックス</summary>
        public int IconIndex = -1;
    }

    /// <summary>
    /// Groups a folder's IShellFolder with its PIDL and full PIDL. All three start unset, and
    /// nothing in this class frees the PIDLs.
    /// </summary>
    class ShellFolderEntry
    {
        /// <summary>フォルダのCOMオブジェクト</summary>
        public IShellFolder ShellFolder = null;
        /// <summary>PIDL</summary>
        public IntPtr Pidl = IntPtr.Zero;
        /// <summary>フルパスのPIDL</summary>
        public IntPtr FullPidl = IntPtr.Zero;
    }
}
