using System;

namespace Torridex.Win32Lib
{
    /// <summary>ファイル/フォルダ管理を補助するクラス。</summary>
    class ShellItemInfo
    {
        /// <summary>属性値</summary>
        public uint Attributes;
        /// <summary>アイコンインデックス</summary>
        public int ImageIndex = -1;
        /// <summary>表示文字列</summary>
        public string DisplayName = "";
        /// <summary>親フォルダ</summary>
        public IShellFolder ShellFolder;
        /// <summary>親フォルダからの相対PIDL</summary>
        public IntPtr RelativePidl = IntPtr.Zero;
        /// <summary>フルパスのPIDL</summary>
        public IntPtr AbsolutePidl = IntPtr.Zero;
        /// <summary>フォルダかどうか</summary>
        public bool IsFolder = false;
        /// <summary>サイズ</summary>
        public long Size = -1;
        /// <summary>パス</summary>
        public string Path = "";
        /// <summary>更新日時</summary>
        public DateTime ModifiedTime = DateTime.MinValue;
        /// <summary>種類</summary>
        public string TypeName = "";
        /// <summary>ツールチップ</summary>
        public string Tooltip = "";
        /// <summary>オーバーレイインデックス</summary>
        public int OverlayIndex = -1;
    }

    /// <summary>
    /// Pairs a folder's COM object with its PIDL and its full PIDL; all three start empty until
    /// they are filled in.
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
