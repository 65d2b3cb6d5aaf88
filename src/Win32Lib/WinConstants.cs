namespace Torridex.Win32Lib
{
	/// <summary>Frame control ids asked through IShellBrowser.GetControlWindow.</summary>
	public class WinConstants
	{
		public const uint FCW_STATUS = 0x0001;
		public const uint FCW_TOOLBAR = 0x0002;
		public const uint FCW_TREE = 0x0003;
	}
}
