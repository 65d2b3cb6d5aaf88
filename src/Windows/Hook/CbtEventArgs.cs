/*
 * Carries a window's class name, handle, title, dialog flag and an lParam as public event-argument
 * fields.
 */
using System;

namespace Torridex.Windows.Hook
{
	/// <summary>
	/// HOOKイベント内で使用する汎用アーギュメントクラス
	/// </summary>
	public class CbtEventArgs : System.EventArgs
	{
		public string ClassName;
		public IntPtr Handle;
		public bool IsDialogWindow;
		public string Title;
		public IntPtr LParam;
	}
}
