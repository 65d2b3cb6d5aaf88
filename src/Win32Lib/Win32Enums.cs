using System;

namespace Torridex.Win32Lib
{
	/// <summary>List-view item states and LVM_GETNEXTITEM flags.</summary>
	public class Win32Enums
	{
		[Flags]
		public enum LVNI : uint
		{
			FOCUSED = 0x0001,
			SELECTED = 0x0002
		}

		[Flags]
		public enum LVIS : uint
		{
			FOCUSED = 0x0001,
			SELECTED = 0x0002
		}
	}
}
