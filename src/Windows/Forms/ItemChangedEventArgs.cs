#region Using Directives

using System;
using System.Windows.Forms;

using Torridex.Win32Lib;
using Win32Structs = Torridex.Win32Lib.Win32Structs;
using Win32Flags = Torridex.Win32Lib.Win32Flags;

#endregion

namespace Torridex.Windows.Forms
{
	#region class ItemChangedEventArgs

	/// <summary>
	/// ShellView OnItemChanged イベント引数
	/// </summary>
	public class ItemChangedEventArgs : EventArgs
	{

		#region 変数

		/// <summary>
		/// 項目インデックス
		/// </summary>
		private int index;

		/// <summary>
		/// 変更後の状態
		/// </summary>
		private uint newState;

		#endregion

		#region プロパティ

		/// <summary>
		/// 項目インデックスを表すプロパティ
		/// </summary>
		public int Index
		{
			// Index as the list view reports it in NMLISTVIEW.iItem.
			get { return index; }
		}

		/// <summary>
		/// 変更後の状態を表すプロパティ
		/// </summary>
		public uint NewState
		{
			// Raw LVIS_* state bits from NMLISTVIEW.uNewState, passed on unchanged.
			get { return newState; }
		}

		#endregion

		#region constructor
		
		/// <summary>
		/// クラスのインスタンスを初期化する。
		/// </summary>
		public ItemChangedEventArgs(int index, uint newState)
		{
			this.index = index;
			this.newState = newState;
		}
		
		#endregion
	}

	#endregion
}
