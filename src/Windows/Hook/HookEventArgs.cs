using System;

namespace Torridex.Windows.Hook
{
	/// <summary>
	/// HookイベントのHandlerの戻り値を返す汎用クラス
	/// </summary>
	public class HookEventArgs : System.EventArgs
	{
		/// <summary>
		/// Hook呼出コード
		/// </summary>
		public int HookCode;
		/// <summary>
		/// Raw message parameters, which stay IntPtr.Zero unless the hook sets them.
		/// </summary>
		public IntPtr wParam;
		public IntPtr lParam;
	}
}
