using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Shell によるファイル操作とコンテキストコマンドの実行
	/// </summary>
	public class SHFOP
	{
		/// <summary>
		/// Context コマンドのインデックス
		/// </summary>
		private enum contextCmdIndex
		{
			CCMDID_EmptyRecycleBin,
			CCMDID_ShowPropertySheet,
			CCMDID_Cut,
			CCMDID_Copy,
			CCMDID_Paste,
			CCMDID_Delete
		}
		/// <summary>
		/// Context Command の辞書
		/// </summary>
		private static string[] commandStrings = 
			{ "(&B)","(&R)","(&T)","(&C)","(&P)","(&D)"};
		/// <summary>
		/// Command の確認メッセージ
		/// </summary>
		private static string[] commandMessages =
			{ "ごみ箱を空にしますか？","プロパティを表示しますか？","切り取りますか？","コピーしますか？","貼り付けますか？","削除しますか？" };
		/// <summary>
		/// SH File Operation 構造体
		/// </summary>
		private static Win32Structs.SHFILEOPSTRUCT shfileOp = new Win32Structs.SHFILEOPSTRUCT();
		/// <summary>
		/// ファイル操作の対象となるファイルを保存
		/// </summary>
		private static ArrayList availableShellObject = new ArrayList();
		/// <summary>
		/// wild card を展開したファイル名を保存
		/// </summary>
		private static ArrayList FromFF = new ArrayList();
		/// <summary>
		/// OnPrepared イベントデリゲートインスタンスを保存する変数
		/// </summary>
		private static TSHFOPPreparedEvent onPreparedEvent;
		/// <summary>
		/// User による Abort が発生したか
		/// </summary>
		private static bool isAborted = false;
		/// <summary>
		/// Source Files の Collections (view only)。カレントディレクトリからのファイル名の相対パスリスト
		/// 基本的に混在リスト
		/// </summary>
		public static ArrayList FromFFList = new ArrayList();
		/// <summary>
		/// Source Files の SHFileInfo、FileInfo を取得するかどうか
		/// </summary>
		public static bool GetFileList = false;
		/// <summary>
		/// File Operation の対象となるファイルの Collections (view only)。
		/// </summary>
		public static ArrayList AimedFiles 
		{ 
			get{ return availableShellObject; }
		}
		/// <summary>
		/// User による Abort が発生したか
		/// </summary>
		public static bool Abort
		{
			get{ return isAborted; }
		}
		/// <summary>
		/// ファイル操作の種類
		/// </summary>
		public static Win32Flags.FileOperations FileOperation
		{
			get{ return (Win32Flags.FileOperations)OperationF; }
			set{ OperationF = (Win32Flags.TwFuncOption)value; }
		}
		/// <summary>
		/// ファイル操作のオプション
		/// </summary>
		public static Win32Flags.ShellFileOperationFlags FileOperationFlags
		{
			get{ return (Win32Flags.ShellFileOperationFlags)Options; }
			set{ Options = (Win32Flags.TfFlagsOption)value; }
		}

		/// <summary>
		/// 指定文字列はタイトル下のアニメーションフレーム内左に表示される
		/// </summary>
		public static string ProgressTitle = "";
		/// <summary>
		/// 移動先のフォルダかリネーム先のファイル名。
		/// </summary>
		public static string ToFolder = "";
		/// <summary>
		/// ファイル操作の種類
		/// </summary>
		public static Win32Flags.TwFuncOption OperationF = Win32Flags.TwFuncOption.wCOPY;
		/// <summary>
		/// オプション
		/// </summary>
		public static Win32Flags.TfFlagsOption Options = Win32Flags.TfFlagsOption.ALLOWUNDO;
		/// <summary>
		/// オーナーウィンドウハンドル
		/// </summary>
		public static IntPtr OwnerWindow = IntPtr.Zero;

		/// <summary>
		/// OnPrepared イベント。ファイル操作指定配列作成直後に発生する
		/// </summary>
		public static event TSHFOPPreparedEvent OnPrepared
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				onPreparedEvent = (TSHFOPPreparedEvent)Delegate.Combine(onPreparedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				onPreparedEvent = (TSHFOPPreparedEvent)Delegate.Remove(onPreparedEvent, value);
			}
		}
		/// <summary>
		/// FileOperationOnPreparedDelegateInstance 実体
		/// </summary>
		public delegate void TSHFOPPreparedEvent(object Sender, ref bool ExecFlag);

		/// <summary>
		/// 指定文字列を含む Context コマンド ID を取得する
		/// </summary>
		/// <param name="icm">IContextMenu インターフェイスポインタ</param>
		/// <param name="cmdStr">検索するメニュー文字列</param>
		/// <param name="flags">フラグ</param>
		/// <returns>Context コマンド ID</returns>
		internal static uint FindMenuCommandId(IContextMenu icm,ref string cmdStr, uint flags)
		{
			//ポップアップメニュー作成
			IntPtr hMenu = Win32Api.CreatePopupMenu();
			//失敗したとき(その可能性はないが。ハンドルなので)
			if(hMenu == IntPtr.Zero)
			{
				// Thrown before the try block, so there is no menu handle yet and nothing to
				// destroy.
				throw new Exception("ポップアップメニューの生成に失敗しました");
			}
			try
			{
				//コンテキストメニュー取得
				if(Win32Macro.Failed
					(icm.QueryContextMenu(hMenu, 0,
					1,
					0x7FFFFFFF,
					flags)))
				{
					//取得失敗
					throw new Exception("コンテキストメニューの取得に失敗しました");
				}
				//使用不能、グレー表示、セパレータ
				uint flgMask = 0x0803;
				//トップメニューのエントリの個数を取得
				uint nCount = (uint)Win32Api.GetMenuItemCount(hMenu);
				//列挙
				for(uint idx = 0;idx < nCount;idx++)
				{
					//位置指定でメニュー項目の状態取得
					uint state = Win32Api.GetMenuState(hMenu, idx,
						0x0400);
					//メニューが使用不能ならスルー
					if((state & flgMask) != 0)
						continue;
					//メニューテキスト取得
					StringBuilder sb = new StringBuilder(256);

					// Items whose text can't be read are skipped rather than failing the whole
					// search, so an owner-drawn or empty item never stops the lookup.
					if(Win32Api.GetMenuString(hMenu, idx , sb, sb.Capacity, 0x0400) == 0)
						continue;
					string menuStr = sb.ToString();
					//"Empty Recycle Bin (&B)" を含んでいる。
					if(menuStr.IndexOf(cmdStr) != -1)
					{
						//それの ID を返す
						return Win32Api.GetMenuItemID(hMenu, (int)idx);
					}
				}
				// Reached when no enabled item matches; the finally block still destroys the menu.
				throw new Exception("指定されたコマンドは存在しないか、実行できません");
			}
			finally
			{
				//ハンドルが使われず終了する場合があるので、再度ここで破棄する
				Win32Api.DestroyMenu(hMenu);
			}
		}
		/// <summary>
		/// ファイル名のリストを '\0' 区切りの文字列にする
		/// </summary>
		/// <param name="list">ファイル名のリスト</param>
		/// <returns>'\0' 区切りの文字列</returns>
		internal static string BuildFileListString(ArrayList list)
		{
			if(list.Count == 0)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			for(int index = 0; index < list.Count; index++)
			{
				// Empty names are dropped so that no empty entry can end the list early; the list
				// holds strings only.
				if((string)list[index] != "")
				{
					sb = sb.Append((string)list[index] + '\0');
				}
			}
			// SHFileOperation needs the list to end in a double null. Each name already ends in
			// '\0', so one more is appended; an all-empty list stays "" with no terminator at all.
			if(sb.Length > 1)
			{
				sb = sb.Append('\0');
			}
			return sb.ToString();
		}
		/// <summary>
		/// ファイルリストから PIDL の配列を取得する
		/// </summary>
		/// <param name="ishfCurr">カレントIShFldrインターフェイス</param>
		/// <param name="list">ファイルリスト</param>
		/// <returns>対象ファイルの PIDL の配列。一つも無ければ null</returns>
		internal static IntPtr[] GetPidlArray(IShellFolder ishfCurr,
			ArrayList list)
		{
			//id リストの配列取得
			ArrayList idList = new ArrayList();
			IntPtr pitem = IntPtr.Zero;
			foreach(string fileName in list)
			{
				if(fileName == "")
				{
					continue;
				}
				// Names that do not resolve to a PIDL are silently skipped. The caller owns each
				// returned PIDL and must free it.
				pitem = ItemIDListManager.GetPIDL(ishfCurr, fileName);
				if(pitem == IntPtr.Zero)
				{
					continue;
				}
				idList.Add(pitem);
			}
			//id リストの配列の個数が 0 なら
			if(idList.Count == 0)
			{
				return null;
			}
			return (IntPtr[])(idList.ToArray(typeof(IntPtr)));
		}
		/// <summary>
		/// パスから IShellFolder を取得する
		/// </summary>
		/// <param name="path">フォルダのパス</param>
		/// <returns>IShellFolder。失敗した時はデスクトップフォルダ</returns>
		internal static IShellFolder GetShellFolderByPath(string path)
		{
			if(path == "")
			{
				throw new Exception("カレントフォルダが与えられていません");
			}
			//デスクトップフォルダインターフェイスを取得
			IShellFolder desktopFolder = ShellFunctions.GetDesktopFolder();
			ItemIDListManager.SpecialFolderInfo sfi;
			try
			{
				sfi = new ItemIDListManager.SpecialFolderInfo(Win32Flags.CSIDL.CSIDL_DESKTOP);
				// The desktop itself can't be bound as a child of the desktop, so it is returned
				// directly.
				if(path == sfi.FolderPath)
				{
					return desktopFolder;
				}
				IntPtr pitem = ItemIDListManager.GetPIDL(desktopFolder, path);
				try
				{
					IShellFolder ishfCurr = ItemIDListManager.GetIShlFldr(desktopFolder, pitem);
					// The desktop folder is released only after a bind that succeeded. If binding
					// throws, the catch below returns the desktop folder, still held.
					Marshal.ReleaseComObject(desktopFolder);
					return ishfCurr;
				}
				finally
				{
					ItemIDListManager.FreePIDL(pitem);
				}
			}
			catch
			{
				return desktopFolder;
			}
		}
		/// <summary>
		/// Absolute PIDL から IShellFolder を取得する
		/// </summary>
		/// <param name="pidl">Absolute PIDL</param>
		/// <returns>IShellFolder</returns>
		internal static IShellFolder GetShellFolderByPidl(IntPtr pidl)
		{
			if(pidl == IntPtr.Zero)
			{
				throw new Exception("カレントアイテムが与えられていません");
			}
			IShellFolder desktopFolder = ShellFunctions.GetDesktopFolder();
			try
			{
				return ItemIDListManager.GetIShlFldr(desktopFolder, pidl);
			}
			finally
			{
				Marshal.ReleaseComObject(desktopFolder);
			}
		}
		/// <summary>
		/// 列挙フラグを指定して IEnumIDList を取得する
		/// </summary>
		internal static IEnumIDList GetEnumIdList(IShellFolder ishfCurr, Win32Flags.SHCONTF flags)
		{
			return ItemIDListManager.GetIEIDL(ishfCurr, (ushort)flags);
		}
		/// <summary>
		/// フォルダ、ファイル、隠しファイルを列挙する IEnumIDList を取得する
		/// </summary>
		internal static IEnumIDList GetEnumIdList(IShellFolder ishfCurr)
		{
			return GetEnumIdList(ishfCurr,
				Win32Flags.SHCONTF.SHCONTF_FOLDERS | Win32Flags.SHCONTF.SHCONTF_NONFOLDERS | Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN);
		}
		/// <summary>
		/// パスを指定して IEnumIDList を取得する
		/// </summary>
		internal static IEnumIDList GetEnumIdListByPath(string path)
		{
			if(path == "")
			{
				throw new Exception("Path が不正です");
			}
			IntPtr pidl = ItemIDListManager.GetFqPIDL(path);
			if(pidl == IntPtr.Zero)
			{
				throw new Exception("pItemIDList の取得に失敗しました");
			}
			IShellFolder ishfCurr = GetShellFolderByPidl(pidl);
			try
			{
				IEnumIDList ieidl = GetEnumIdList(ishfCurr);
				if(ieidl == null)
				{
					throw new Exception("IEnumIDList の取得に失敗しました");
				}
				return ieidl;
			}
			finally
			{
				Marshal.ReleaseComObject(ishfCurr);
				ItemIDListManager.FreePIDL(pidl);
			}
		}
		/// <summary>
		/// アイテムがフォルダ(ストリームでない)かどうか
		/// </summary>
		internal static bool IsFolderItem(IShellFolder ishfCurr, IntPtr[] pidls)
		{
			const uint SFGAO_FOLDER = (uint)Win32Flags.SFGAOF.SFGAO_FOLDER;
			const uint SFGAO_STREAM = (uint)Win32Flags.SFGAOF.SFGAO_STREAM;
			uint attr = ItemIDListManager.GetAttributes(ishfCurr, pidls, SFGAO_FOLDER | SFGAO_STREAM);
			// Zip-like containers report both FOLDER and STREAM; only items with FOLDER and
			// without STREAM are recursed into as directories.
			return (attr & SFGAO_STREAM) == 0 && (attr & SFGAO_FOLDER) != 0;
		}
		/// <summary>
		/// SH File Operation 構造体に定義値を設定
		/// </summary>
		private static void setupFileOperation()
		{
			shfileOp.hwnd = OwnerWindow;
			shfileOp.wFunc = (uint)OperationF;
			shfileOp.fFlags = (ushort)Options;
			shfileOp.fAnyOperationsAborted = 0;
			shfileOp.hNameMappings = IntPtr.Zero;
			shfileOp.lpszProgressTitle = ProgressTitle;
		}
		private static void extractWildCardedFilesFromDirectory(string wildCard)
		{
			// Only the file-name part may contain wildcards. The directory must exist, or GetFiles
			// throws and Execute returns false. A name without a directory part is expanded in
			// the current directory.
			string dirName = Path.GetDirectoryName(wildCard);
			if(dirName == "")
			{
				dirName = ".";
			}
			DirectoryInfo dirInfo = new DirectoryInfo(dirName);
			FileInfo[] fileInfos = dirInfo.GetFiles(Path.GetFileName(wildCard));
			foreach(FileInfo info in fileInfos)
			{
				// Names are rebuilt from dirName, so relative wildcards stay relative to the
				// current directory.
				string file = dirName + "\\" + info.Name;
				FromFF.Add(file);
			}
		}
		/// <summary>
		/// List 内から wildCard 指定のファイルを展開して、FromFF に保存
		/// </summary>
		private static void extractWildCardedFiles()
		{
			FromFF.Clear();
			int fileCount = FromFFList.Count;
			if(fileCount == 0)
			{
				return;
			}
			for(int index = 0; index < fileCount; index++)
			{
				string fileName = (string)FromFFList[index];
				if(fileName != "")
				{
					// A name containing '*' or '?' is expanded against the disk at this moment;
					// any other name is passed through unchanged, even if it does not exist.
					if(fileName.IndexOf("*") != -1 || fileName.IndexOf("?") != -1)
					{
						extractWildCardedFilesFromDirectory(fileName);
					}
					else
					{
						FromFF.Add(fileName);
					}
				}
			}
		}

		/// <summary>
		/// Shell を指定してファイル情報取得
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <returns>ファイル情報取得に成功すれば true</returns>
		private static bool setFileObject(string fileName)
		{
			try
			{
				// Any failure, such as a bad path given to FileInfo, returns false, and nothing is
				// added to the list.
				setFileObject(fileName,availableShellObject);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Shell を指定してファイル情報取得
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <param name="ary">File Object のArray</param>
		private static void setFileObject(string fileName,ArrayList ary)
		{
			FILEOBJECT obj = new FILEOBJECT();
			obj.fileName = fileName;
			//アイコン、システムアイコンインデックス、種類、表示名、属性
			ShellApi.SHGetFileInfo(
				fileName, 0,
				ref obj.fileInfo.SHFileInfo,
				(uint)Marshal.SizeOf(obj.fileInfo.SHFileInfo),
				0x4F00);
			obj.fileInfo.FindData = new FileInfo(fileName);
			ary.Add(obj);
		}
		
		/// <summary>
		/// Shell を指定して配下のサブディレクトリ内のファイル情報を取得
		/// </summary>
		/// <param name="folder">folder</param>
		private static void setFileObjectsRecursively(IntPtr folder)
		{
			IShellFolder ishfCurr = GetShellFolderByPidl(folder);
			try
			{
				//folder 内の全アイテムを列挙
				Win32Flags.SHCONTF flags = Win32Flags.SHCONTF.SHCONTF_FOLDERS | Win32Flags.SHCONTF.SHCONTF_NONFOLDERS | Win32Flags.SHCONTF.SHCONTF_INCLUDEHIDDEN;
				IEnumIDList ieidl = ItemIDListManager.GetIEIDL(ishfCurr, (ushort)flags);
				try
				{
					//列挙したアイテムのPIDLを取得し、
					uint celt = 0;
					IntPtr[] rgelt = new IntPtr[1];
					// Items are fetched one at a time. Next returns S_OK (0) only while items
					// remain, and celt is not inspected.
					while (ieidl.Next(1, out rgelt[0], ref celt) == Win32Flags.S_OK)
					{
						try
						{
							IntPtr pidl = ItemIDListManager.Concatenate(folder, rgelt[0]);
							try
							{
								string path = ItemIDListManager.GetPath(pidl);
								// ディレクトリのとき
								if (IsFolderItem(ishfCurr, rgelt))
								{
									//ディレクトリの場合、再帰的に探索
									setFileObjectsRecursively(pidl);
								}
								else
								{
									//ディレクトリ以外ならそのファイルのフルパスをArrayListに保存
									if(GetFileList)
									{
										setFileObject(path);
									}
									else
									{
										availableShellObject.Add(path);
									}
								}

							}
							finally
							{
								// always free it!
								ItemIDListManager.FreePIDL(pidl);
							}
						}
						finally
						{
							//必ず解放する
							ItemIDListManager.FreePIDL(rgelt[0]);
						}
					}

				}
				finally
				{
					//必ず解放する
					Marshal.ReleaseComObject(ieidl);
				}
			}
			finally
			{
				Marshal.ReleaseComObject(ishfCurr);
			}
		}
		/// <summary>
		/// FromFFList 内の項目がファイルだった場合、無条件で対象リストに格納
		/// </summary>
		/// <param name="fullPathName">パス付きファイル名</param>
		/// <returns>項目数が一つでもあれば true</returns>
		private static bool setFileObjectsSingly(string fullPathName)
		{
			//登録
			IntPtr pidl = ItemIDListManager.GetFqPIDL(fullPathName);
			if(pidl == IntPtr.Zero)
			{
				return false;
			}
			try
			{
				Win32Structs.SHFILEINFO shSHInfo = new Win32Structs.SHFILEINFO();
				//pidlからファイルの属性を取得
				ShellApi.SHGetFileInfo(pidl, 0, ref shSHInfo, (uint)Marshal.SizeOf(shSHInfo),
					0x0808);

				//フォルダチェック
				if(((uint)Win32Flags.SFGAOF.SFGAO_FOLDER & shSHInfo.dwAttributes) == 0)
				{
					//ディレクトリ以外なら
					if(GetFileList)
					{
						setFileObject(fullPathName);
					}
					else
					{
						availableShellObject.Add(fullPathName);
					}
				}
				else
				{
					//ディレクトリなら、サブディレクトリまで探索
					setFileObjectsRecursively(pidl);
				}
			}
			finally
			{
				ItemIDListManager.FreePIDL(pidl);
			}
			// True if the list holds anything at all, including items from earlier names, not only
			// this one.
			return availableShellObject.Count > 0;
		}
		/// <summary>
		/// wild card の条件にあったファイルのファイル情報を取得し、list に格納
		/// </summary>
		/// <param name="path">パスまでのファイル名</param>
		/// <param name="wildCard">ファイル名</param>
		/// <param name="list">Files 収集場所</param>
		/// <returns>ファイルサイズの合計</returns>
		private static long setFileObjectsMSK(string path, string wildCard,ArrayList list)
		{
			long totalSize = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			// AllDirectories includes every subfolder, so the total can cover far more files than
			// the top folder holds.
			FileInfo[] fileInfos = dirInfo.GetFiles(wildCard, SearchOption.AllDirectories);
			foreach(FileInfo info in fileInfos)
			{
				totalSize += info.Length;
				setFileObject(info.FullName,list);
			}
			return totalSize;
		}
		/// <summary>
		/// wild card の条件にあったファイルのフルパス名を list に格納
		/// </summary>
		/// <param name="path">パスまでのファイル名</param>
		/// <param name="wildCard">ファイル名</param>
		/// <param name="list">Files 収集場所</param>
		/// <returns>ファイルサイズの合計</returns>
		private static long setFileNamesMSK(string path, string wildCard,ArrayList list)
		{
			long size = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			FileInfo[] fileInfos = dirInfo.GetFiles(wildCard, SearchOption.AllDirectories);
			foreach(FileInfo info in fileInfos)
			{
				size += info.Length;
				list.Add(info.FullName);
			}
			return size;
		}
		/// <summary>
		/// 指定ファイル列と移動先を使って fileOperation の定義値でファイル操作を実行
		/// </summary>
		/// <param name="fromFiles">'\0' 区切りの対象ファイル</param>
		/// <param name="toFolder">移動先</param>
		/// <returns>エラーが発生しなければ true</returns>
		private static bool execute(string fromFiles, string toFolder)
		{
			// These trailing nulls make the double-null terminator SHFileOperation needs. Execute
			// has already ended every name with '\0', so this adds the final one. ToFolder may end
			// up with several extra nulls, which the API ignores after the first pair.
			fromFiles += '\0';
			toFolder += '\0';
			// The struct is static and shared, so every field set by earlier calls is overwritten
			// here before pFrom and pTo are replaced. Concurrent calls would overwrite each
			// other's buffers.
			setupFileOperation();
			shfileOp.pFrom = Marshal.StringToHGlobalUni(fromFiles);
			shfileOp.pTo = Marshal.StringToHGlobalUni(toFolder);
			try
			{
				bool flag = true;
				if(onPreparedEvent != null)
				{
					// A handler may set flag to false to cancel; a cancelled move then creates
					// no target folder and asks nothing.
					onPreparedEvent(null, ref flag);
				}
				//移動先フォルダが存在しなければ作成する
				if(flag && OperationF == Win32Flags.TwFuncOption.wMOVE &&
					(Options & Win32Flags.TfFlagsOption.MULTIDESTFILES) == 0 &&
					!Directory.Exists(ToFolder))
				{
					// Unless NOCONFIRMMKDIR is set, the user must confirm; returning false here
					// leaves isAborted unchanged from the previous call.
					if((Options & Win32Flags.TfFlagsOption.NOCONFIRMMKDIR) == 0)
					{
						DialogResult res = MessageBox.Show(ToFolder + " は存在しません。作成しますか？",
							"確認",
							MessageBoxButtons.OKCancel,
							MessageBoxIcon.Exclamation,
							MessageBoxDefaultButton.Button2);
						if(res != DialogResult.OK)
						{
							return false;
						}
					}
					Directory.CreateDirectory(ToFolder);
				}
				try
				{
					if(flag)
					{
						bool res = ShellApi.SHFileOperation(ref shfileOp) == 0;
						// fAnyOperationsAborted is written by the shell when the user cancels part
						// of the operation, so it is read back only after the call returns.
						isAborted = (shfileOp.fAnyOperationsAborted != 0);
						if(res)
						{
							// A call that returns 0 but was cancelled by the user still counts as
							// failure for the caller.
							res = !isAborted;
							// Broadcasts a change for all events (SHCNE_ALLEVENTS) with flag 3 so
							// open shell views refresh after the operation.
							ShellApi.SHChangeNotify(
								0x7FFFFFFF,
								3,
								IntPtr.Zero,
								IntPtr.Zero);
						}
						return res;
					}
					else
					{
						isAborted = true;
						return false;
					}
				}
				catch
				{
					// Any exception from the shell call is rethrown as a generic one. The finally
					// block below still frees both global buffers, because it encloses this try.
					throw new Exception("File Operation に失敗しました");
				}
			}
			finally
			{
				// StringToHGlobalUni allocated both buffers; they must be freed on every path,
				// including the early return after a declined folder prompt.
				Marshal.FreeHGlobal(shfileOp.pTo);
				Marshal.FreeHGlobal(shfileOp.pFrom);
			}
		}
		/// <summary>
		/// ConfigMenu を実行。投げられたメソッドに応じて呼び出し先を判別し、
		/// 必要であれば確認メッセージを表示する
		/// </summary>
		/// <param name="ishfCurr">ShellFolder</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		/// <param name="confirmMessage">確認メッセージ</param>
		/// <param name="cmdID">メソッド指定文字列の配列ID</param>
		private static void doContextCommand(IShellFolder ishfCurr,
			IntPtr[] pidlList, bool msgFlag, 
			string confirmMessage, int cmdID)
		{
			if(ishfCurr == null || pidlList == null || pidlList.Length == 0)
			{
				throw new Exception("Context command を実行するための情報が不足しています。");
			}
			// cmdID indexes both commandStrings and commandMessages, which must stay parallel to
			// contextCmdIndex.
			if(cmdID < 0 || cmdID >= commandStrings.Length)
			{
				throw new Exception("Command ID が不正です。");
			}
			// false: the caller owns ishfCurr and the PIDLs, so this info must not release them
			// when it is finalized.
			CMCommandInfo cmi = new CMCommandInfo(false);
			cmi.commandString = commandStrings[cmdID];
			if(msgFlag)
			{
				// With msgFlag, an empty message falls back to the default text for that command,
				// so a prompt is always shown.
				if(confirmMessage != "")
				{
					cmi.confirmMessage = confirmMessage;
				}
				else
				{
					cmi.confirmMessage = commandMessages[cmdID];
				}
			}
			cmi.ishfCurr = ishfCurr;
			cmi.pitemList = pidlList;
			DoContextCommand(cmi);
		}
		/// <summary>
		/// 指定ファイルの File Operation を実行する
		/// </summary>
		/// <param name="listupFlag">ファイルリスト取得フラグ</param>
		/// <returns>エラーが無ければ true</returns>
		public static bool Execute(bool listupFlag)
		{
			//FromFile の個数を取得
			if(FromFFList == null || FromFFList.Count == 0)
			{
				return false;
			}
			//移動先が空ならチェック(ファイル削除の場合は確認しない)
			if(OperationF != Win32Flags.TwFuncOption.wDELETE && ToFolder == "")
			{
				return false;
			}
			try
			{
				//SourceFile をクリア
				if(availableShellObject != null) availableShellObject.Clear();
				//FromFile の wild card を展開
				extractWildCardedFiles();
				//展開した list の項目数を確認
				int fileCount = FromFF.Count;
				if(fileCount == 0)
				{
					return false;
				}
				string fromFiles = "";
				if(listupFlag)
				{
					for(int index = 0; index < fileCount;index++)
					{
						string fileName = (string)FromFF[index];
						//対象リストに格納
						setFileObjectsSingly(fileName);
						fromFiles += fileName + '\0';
					}
				}
				else
				{
					for(int index = 0;index < fileCount;index++)
					{
						string fileName = (string)FromFF[index];
						fromFiles += fileName + '\0';
					}
				}
				string toFolder = ToFolder;
				if(OperationF == Win32Flags.TwFuncOption.wRENAME)
				{
					string renameName = Path.GetFileName(ToFolder);
					// Catches names of the form "*.ext", which go on as "?*.ext" in the same
					// folder; ToFolder itself stays as it was set.
					if(renameName.IndexOf(".") == 1 && renameName[0] == '*')
					{
						toFolder = ToFolder.Substring(0, ToFolder.Length - renameName.Length) + renameName.Insert(renameName.IndexOf("*"), "?");
					}
				}
				toFolder += '\0';
				return execute(fromFiles, toFolder);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 指定ファイルの File Operation を実行する
		/// </summary>
		/// <returns>エラーが無ければ true</returns>
		public static bool Execute()
		{
			return Execute(true);
		}
		/// <summary>
		/// 指定ファイルの File Operation を実行する
		/// </summary>
		/// <param name="listupFlag">ファイルリスト取得フラグ</param>
		/// <param name="hNameMappings">名前マッピング情報</param>
		/// <returns>エラーが無ければ true</returns>
		public static bool Execute(bool listupFlag,out IntPtr hNameMappings)
		{
			bool result = Execute(listupFlag);
			if(result && (Options & Win32Flags.TfFlagsOption.WANTMAPPINGHANDLE) != 0)
			{
				// The mapping handle comes from the shared struct, so it is only meaningful right
				// after this call and only when WANTMAPPINGHANDLE was set.
				hNameMappings = shfileOp.hNameMappings;
			}
			else
			{
				hNameMappings = IntPtr.Zero;
			}
			return result;
		}
		/// <summary>
		/// ConfigMenu を実行。投げられたメソッドに応じて呼び出し先を判別し、
		/// 必要であれば確認メッセージを表示する
		/// </summary>
		/// <param name="cmi">Command information</param>
		public static void DoContextCommand(CMCommandInfo cmi)
		{
			if(!cmi.IsOK)
			{
				throw new Exception("コマンド情報が不正です");
			}
			//Context Menu のインターフェイスポインタを取得する
			IContextMenu icm = (IContextMenu)ItemIDListManager.GetUIObject(cmi.ishfCurr, 
				cmi.pitemList.Length, ref cmi.pitemList, ShellGUIDs.IID_IContextMenu);
			try
			{
				//指定したコンテキストコマンドの ID を取得
				uint i = FindMenuCommandId(icm, ref cmi.commandString, (uint)cmi.cmFlag);
				//メッセージが指定しているなら、指定された Context コマンドを実行する前に一度確認
				if(cmi.confirmMessage != "")
				{
					DialogResult res = MessageBox.Show(cmi.confirmMessage,
						"確認",
						MessageBoxButtons.OKCancel,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2);
					if(res != DialogResult.OK)
					{
						return;
					}
				}
				Win32Structs.CMINVOKECOMMANDINFO cmi2;
				cmi2 = new Win32Structs.CMINVOKECOMMANDINFO();
				cmi2.cbSize = (uint)Marshal.SizeOf(cmi2);
				cmi2.fMask = 0;
				cmi2.hwnd = cmi.hwndOwner;
				// The menu was filled starting at command ID 1 (idCmdFirst in QueryContextMenu),
				// so the verb passed to InvokeCommand is the offset from that base: an item with
				// ID 5 is invoked as verb 4.
				cmi2.lpVerb = Win32Macro.MAKEINTRESOURCE(i - 1);
				cmi2.lpParameters = IntPtr.Zero;
				cmi2.lpDirectory = IntPtr.Zero;
				//SW_SHOWNORMAL
				cmi2.nShow = 1;
				cmi2.dwHotKey = 0;
				cmi2.hIcon = IntPtr.Zero;
				//指定コマンドの実行
				icm.InvokeCommand(ref cmi2);
			}
			finally
			{
				//参照解消
				Marshal.ReleaseComObject(icm);
			}
		}
		
		/// <summary>
		/// ConfigMenu を取得
		/// </summary>
		/// <param name="ishfParent">IShellFolder instance</param>
		/// <param name="pidls">item ID List</param>
		/// <returns>成功すれば ContextMenu、そうでなければ null</returns>
		public static IContextMenu GetIContextMenu(IShellFolder ishfParent, IntPtr[] pidls)
		{
			try
			{
				return ShellFunctions.GetContextMenu(ishfParent,pidls);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// ConfigMenu を取得
		/// </summary>
		/// <param name="icm">IContextMenu instance</param>
		/// <returns>成功すれば ContextMenu、そうでなければ null</returns>
		public static IContextMenu2 GetIContextMenu2(IContextMenu icm)
		{
			try
			{
				return ShellFunctions.GetContextMenu2(icm);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// ConfigMenu を取得
		/// </summary>
		/// <param name="icm">IContextMenu instance</param>
		/// <returns>成功すれば ContextMenu、そうでなければ null</returns>
		public static IContextMenu3 GetIContextMenu3(IContextMenu icm)
		{
			try
			{
				return ShellFunctions.GetContextMenu3(icm);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// ポップアップ Context メニューを表示する
		/// </summary>
		/// <param name="hwndOwner">オーナーウィンドウ</param>
		/// <param name="icm">コンテキストメニュー</param>
		public static void PopupContextMenu(IntPtr hwndOwner,IContextMenu icm)
		{
			if(icm == null)
				return;
			//ポップアップメニュー作成
			IntPtr hMenu = Win32Api.CreatePopupMenu();
			//失敗したとき(その可能性はないが。ハンドルなので)
			if(hMenu == IntPtr.Zero)
			{
				throw new Exception("ポップアップメニューの生成に失敗しました");
			}
			try
			{
				//コンテキストメニュー取得
				if(Win32Macro.Failed(
					icm.QueryContextMenu(hMenu, 0,
					1,
					0x7FFFFFFF,
					(uint)Win32Flags.CMF.CMF_EXPLORE)))
				{
					//取得失敗
					throw new Exception("コンテキストメニューの取得に失敗しました");
				}
				//マウス位置取得
				Point point = Control.MousePosition;
				//ポップアップメニュー表示
				uint menuID = Win32Api.TrackPopupMenuEx(hMenu,
					Win32Flags.TPM.RIGHTBUTTON | Win32Flags.TPM.RETURNCMD,
					point.X, point.Y, hwndOwner, IntPtr.Zero);
				//未選択なら OK
				if(menuID == 0)
				{
					return;
				}
				Win32Structs.CMINVOKECOMMANDINFO cmi;
				cmi = new Win32Structs.CMINVOKECOMMANDINFO();
				cmi.cbSize = (uint)Marshal.SizeOf(cmi);
				cmi.fMask = 0;
				cmi.hwnd = hwndOwner;
				// Same offset rule as in DoContextCommand: IDs start at 1, so subtracting 1 gives
				// the zero-based verb. A menuID of 0 means nothing was chosen and has already
				// returned.
				cmi.lpVerb = Win32Macro.MAKEINTRESOURCE(menuID - 1);
				cmi.lpParameters = IntPtr.Zero;
				cmi.lpDirectory = IntPtr.Zero;
				//SW_SHOWNORMAL
				cmi.nShow = 1;
				cmi.dwHotKey = 0;
				cmi.hIcon = IntPtr.Zero;
				//指定コマンドの実行
				icm.InvokeCommand(ref cmi);
				
			}
			finally
			{
				//使用終了したので破棄
				Win32Api.DestroyMenu(hMenu);
			}
		}

		/// <summary>
		/// ごみ箱を空にするためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="msgFlag">メッセージ表示有無</param>
		public static void EmptyRecycleBin(bool msgFlag)
		{
			string s = "";
			if(msgFlag)
			{
				s = commandMessages[(int)contextCmdIndex.CCMDID_EmptyRecycleBin];
			}
			EmptyRecycleBin(s);
		}
		/// <summary>
		/// ごみ箱を空にするためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="confirmMessage">確認メッセージ</param>
		public static void EmptyRecycleBin(string confirmMessage)
		{
			//ごみ箱の Absolute PIDL を取得
			IntPtr[] pitemList = new IntPtr[1];
			pitemList[0] = ItemIDListManager.GetFqPIDLofSpecialFolder((int)Win32Flags.CSIDL.CSIDL_BITBUCKET);
			try
			{
				IShellFolder ishfCurr = ShellFunctions.GetDesktopFolder();
				try
				{
					doContextCommand(ishfCurr, pitemList, confirmMessage != "",
						confirmMessage, (int)contextCmdIndex.CCMDID_EmptyRecycleBin);
				}
				finally
				{
					Marshal.ReleaseComObject(ishfCurr);
				}
			}
			finally
			{
				//ごみ箱の Absolute PIDL を解放
				ItemIDListManager.FreePIDL(pitemList[0]);
			}
		}
		/// <summary>
		/// プロパティシート表示のためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="ishfCurr">カレントインターフェイス</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void ShowPropertySheet(IShellFolder ishfCurr, IntPtr[] pidlList, bool msgFlag)
		{
			doContextCommand(ishfCurr,pidlList, msgFlag,
				"", (int)contextCmdIndex.CCMDID_ShowPropertySheet);
		}
		/// <summary>
		/// プロパティシート表示のためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="currFolder">カレントフォルダ</param>
		/// <param name="fileList">ファイルリスト</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void ShowPropertySheet(string currFolder, ArrayList fileList, bool msgFlag)
		{
			// 指定ファイルを含んだ親フォルダの ShellFolder
			IShellFolder ishfCurr = GetShellFolderByPath(currFolder);
			try
			{
				// ファイルリストを ItemIDList の配列に格納
				IntPtr[] pidlList = GetPidlArray(ishfCurr, fileList);
				try
				{
					if(pidlList == null)
					{
						// When no item resolves, the properties are shown for currFolder itself,
						// through its parent folder and its own child PIDL.
						Marshal.ReleaseComObject(ishfCurr);
						IntPtr pitem;
						ishfCurr = ItemIDListManager.GetParentIShlFldr(
							currFolder,out pitem);
						if(ishfCurr != null && pitem != IntPtr.Zero)
						{
							pidlList = new IntPtr[1]{pitem};
						}
						else
						{
							// On this path ishfCurr has already been released and may have been
							// replaced by null, which is why the outer finally checks for null.
							throw new Exception("プロパティ表示に失敗しました");
						}
					}
					doContextCommand(ishfCurr,pidlList, msgFlag,
						"", (int)contextCmdIndex.CCMDID_ShowPropertySheet);
				}
				finally
				{
					// pidlList の解放
					if(pidlList != null)
					{
						for(int i = 0;i < pidlList.Length;i++)
						{
							ItemIDListManager.FreePIDL(pidlList[i]);
						}
					}
				}
			}
			finally
			{
				// ishfCurr の解放
				if(ishfCurr != null)
				{
					Marshal.ReleaseComObject(ishfCurr);
				}
			}
		}
		/// <summary>
		/// アイテム切り取りのためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="ishfCurr">カレントインターフェイス</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void CutShellItems(IShellFolder ishfCurr, IntPtr[] pidlList, bool msgFlag)
		{
			doContextCommand(ishfCurr,pidlList, msgFlag,
				"", (int)contextCmdIndex.CCMDID_Cut);
		}
		/// <summary>
		/// アイテム貼り付けのためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="ishfCurr">カレントインターフェイス</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void PasteShellItems(IShellFolder ishfCurr, IntPtr[] pidlList, bool msgFlag)
		{
			doContextCommand(ishfCurr,pidlList, msgFlag,
				"", (int)contextCmdIndex.CCMDID_Paste);
		}
		/// <summary>
		/// アイテムコピーのためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="ishfCurr">カレントインターフェイス</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void CopyShellItems(IShellFolder ishfCurr, IntPtr[] pidlList, bool msgFlag)
		{
			doContextCommand(ishfCurr, pidlList, msgFlag,
				"", (int)contextCmdIndex.CCMDID_Copy);
		}
		/// <summary>
		/// ファイル削除のためのコンテキストコマンドを実行
		/// </summary>
		/// <param name="ishfCurr">カレントインターフェイス</param>
		/// <param name="pidlList">PIDL の配列</param>
		/// <param name="msgFlag">確認メッセージ表示有無</param>
		public static void DeleteShellItems(IShellFolder ishfCurr, IntPtr[] pidlList, bool msgFlag)
		{
			doContextCommand(ishfCurr, pidlList, msgFlag,
				"", (int)contextCmdIndex.CCMDID_Delete);
		}
		/// <summary>
		/// 与えられた full path に対し、ファイルの状態を判定する。ファイルが存在すれば、true を返す
		/// </summary>
		/// <param name="fileName">パスと名前</param>
		/// <param name="findData">WIN32_FIND_DATA</param>
		/// <returns>ディレクトリでないファイルが存在する場合のみ true</returns>
		public static bool GetFindData(ref string fileName, ref Win32Structs.WIN32_FIND_DATA findData)
		{
			try
			{
				IntPtr hFF = Win32Api.FindFirstFile(fileName, out findData);
				if(hFF == Win32Const.INVALID_HANDLE_VALUE)
				{
					return false;
				}
				Win32Api.FindClose(hFF);
				// Only the first match counts, so a pattern name reports on whichever entry
				// FindFirstFile returns first.
				return (findData.dwFileAttributes & FileAttributes.Directory) == 0;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// KB 単位に整形した文字列を取得
		/// </summary>
		/// <param name="lSize">ファイルサイズ</param>
		/// <returns>サイズ整形済み文字列</returns>
		public static string formatKBSize(long lSize)
		{
			//処理ファイルサイズ取得
			string sSize = "";
			// Any non-zero size under 1 KB shows as "1 KB", so small files never show "0 KB"; only
			// a size of exactly 0 does.
			if (lSize < 1024)
			{
				if (lSize == 0)
				{
					sSize = "0";
				}
				else
				{
					sSize = "1";
				}
			}
			else
			{
				System.Globalization.NumberFormatInfo dnfi = new System.Globalization.NumberFormatInfo();
				dnfi.NumberDecimalDigits = 0;
				// Rounds half up: 1536 bytes gives (1536 + 512) / 1024 = 2, shown as "2 KB". 0 decimal
				// digits keeps the "n" format free of fractions while keeping group separators,
				// e.g. "1,234 KB".
				sSize = ((lSize + 512) / 1024).ToString("n", dnfi);
			}
			return sSize + " KB";
		}
		/// <summary>
		/// ファイルタイムをデートタイムに変換する。
		/// </summary>
		/// <param name="fileTime">ファイルタイム</param>
		/// <returns>デートタイム</returns>
		public static DateTime FileTimeToDateTime(Win32Structs.FILETIME fileTime)
		{
			// The two 32-bit halves form a 64-bit FILETIME: high 1, low 5 gives 4294967301 ticks
			// of 100 ns.
			return DateTime.FromFileTime(((long)fileTime.dwHighDateTime << 32) + fileTime.dwLowDateTime);
		}
		/// <summary>
		/// 必要な情報を FindData から取得する
		/// </summary>
		/// <param name="findData">ファイルの全情報</param>
		/// <param name="fileSize">検索に与えたファイルのサイズ</param>
		/// <param name="lastWriteDateTime">検索に与えたファイルのタイムスタンプ</param>
		public static void GetFileSizeAndLastWriteDateTime(Win32Structs.WIN32_FIND_DATA findData,
			out long fileSize,out DateTime lastWriteDateTime)
		{
			// Example: high 1 and low 0 is 4294967296 bytes (4 GB). The casts to long come before
			// the shift, so no bits are lost.
			fileSize = ((long)findData.nFileSizeHigh << 32) + findData.nFileSizeLow;
			lastWriteDateTime = FileTimeToDateTime(findData.ftLastWriteTime);
		}
		/// <summary>
		/// FindData から filesize を取得する
		/// </summary>
		/// <param name="findData">ファイルサーチデータ</param>
		/// <returns>ファイルサイズ</returns>
		public static long GetFileSizeFromFindData(Win32Structs.WIN32_FIND_DATA findData)
		{
			return ((long)findData.nFileSizeHigh << 32) + findData.nFileSizeLow;
		}
		/// <summary>
		/// shell32 のメジャーおよびマイナーバージョンを整数値で取得。
		/// 上位16bit がメジャーバージョン、下位16bit がマイナーバージョン。
		/// </summary>
		/// <returns>shell32 のメジャーおよびマイナーバージョンを整数値で取得</returns>
		public static int GetShell32Version()
		{
			//システムフォルダのパスを取得
			string path = Environment.GetFolderPath(Environment.SpecialFolder.System);
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(path + "\\shell32.dll");
			// Example: version 6.1 gives (6 << 16) + 1 = 393217; 16 bits is enough for a minor
			// part up to 65535.
			return (fvi.FileMajorPart << 16) + fvi.FileMinorPart;
		}
		/// <summary>
		/// 指定ファイルが特殊フォルダかどうかを調べ、そのパスに変換する
		/// </summary>
		/// <param name="folderName">特殊フォルダ名</param>
		/// <returns>指定ファイルが特殊フォルダなら true</returns>
		public static bool IsSpecialFolder(ref string folderName)
		{
			ArrayList folderList;
			if(ItemIDListManager.SearchSpFolderDisplayName(folderName, out folderList))
			{
				if(folderList.Count != 0)
				{
					folderName = ((ItemIDListManager.SpecialFolderInfo)folderList[0]).FolderPath;
					if(folderName != "")
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// 指定条件に合致するファイル群のサイズを Byte 単位で取得
		/// </summary>
		/// <param name="folder">フォルダ</param>
		/// <param name="maskStr">マスク付きファイル</param>
		/// <param name="fileList">フルパス名または FileObject の Array</param>
		/// <param name="getObj">ファイル情報取得の可否</param>
		/// <returns>指定条件に合致するファイル群のサイズ。 Byte 単位で取得</returns>
		public static long GetFileListMSK(string folder,string maskStr,ArrayList fileList,bool getObj)
		{
			//対象ディレクトリが存在しない場合はスルー
			if(!Directory.Exists(folder))
			{
				return 0;
			}
			//なんの指定もなければワイルドカードを *.* にする
			if(maskStr == "")
			{
				// An empty mask means every file; the "*.*" pattern also matches names without an
				// extension.
				maskStr = "*.*";
			}
			// A missing folder has already returned, so its caller's list is left untouched.
			fileList.Clear();
			if(getObj)
			{
				return setFileObjectsMSK(folder, maskStr,fileList);
			}
			return setFileNamesMSK(folder, maskStr, fileList);
		}
		/// <summary>
		/// ファイルリストを解放する。
		/// </summary>
		/// <param name="fileObjectList">ファイルリスト</param>
		/// <returns>常に true</returns>
		public static bool FreeStrList(ArrayList fileObjectList)
		{
			fileObjectList.Clear();
			fileObjectList.TrimToSize();
			return true;
		}

		/// <summary>
		/// Context コマンドの実行情報
		/// </summary>
		public class CMCommandInfo
		{
			public IShellFolder ishfCurr;
			public IntPtr[] pitemList;
			/// <summary>
			/// Reset 時にアイテムリストと ShellFolder を解放するか
			/// </summary>
			private bool freeFlag = true;
			public string commandString = "";
			public string confirmMessage = "";
			public IntPtr hwndOwner = IntPtr.Zero;
			public Win32Flags.CMF cmFlag = Win32Flags.CMF.CMF_EXPLORE;

			/// <summary>
			/// 実行に必要な情報がそろっているか
			/// </summary>
			public bool IsOK
			{
				get
				{
					// Throws instead of returning false when pitemList is null.
					return commandString != "" && ishfCurr != null && pitemList.Length > 0;
				}
			}
			public CMCommandInfo() : this(true)
			{
			}
			public CMCommandInfo(bool freeFlag)
			{
				this.freeFlag = freeFlag;
			}
			/// <summary>
			/// The finalizer runs on the finalizer thread, so releasing COM objects from here only
			/// happens when freeFlag is true, which is the default constructor's choice.
			/// </summary>
			~CMCommandInfo()
			{
				Reset();
			}
			/// <summary>
			/// アイテムリストを解放する
			/// </summary>
			public void FreeItemList()
			{
				if(pitemList == null)
				{
					return;
				}
				for(int i = 0; i < pitemList.Length; i++)
				{
					if(pitemList[i] != IntPtr.Zero)
					{
						ItemIDListManager.FreePIDL(pitemList[i]);
						// Each slot is zeroed after it is freed, so a second Reset never frees the
						// same PIDL twice.
						pitemList[i] = IntPtr.Zero;
					}
				}
				pitemList = null;
			}
			/// <summary>
			/// ShellFolder を解放する
			/// </summary>
			public void FreeIShellFolder()
			{
				if(ishfCurr != null)
				{
					Marshal.ReleaseComObject(ishfCurr);
					ishfCurr = null;
				}
			}
			/// <summary>
			/// 解放フラグが立っていれば保持しているリソースを解放する
			/// </summary>
			public void Reset()
			{
				if(freeFlag)
				{
					FreeItemList();
					FreeIShellFolder();
				}
			}
		}
		/// <summary>
		/// ファイル名とファイル情報
		/// </summary>
		public struct FILEOBJECT
		{
			public string fileName;
			public TFI fileInfo;
		}
		/// <summary>
		/// Shell のファイル情報と FileInfo
		/// </summary>
		public struct TFI
		{
			public Win32Structs.SHFILEINFO SHFileInfo;
			public FileInfo FindData;
		}
	}
}
