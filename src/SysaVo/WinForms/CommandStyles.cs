/*
 * Combinable command style flags, where GroupHead (6) equals Group (2) plus Head (4), and a
 * two-value toggle state.
 */
using System;

namespace SysaVo.WinForms
{
	[Flags]
	public enum CommandStyles
	{
		None = 0,
		TwoState = 1,
		Group = 2,
		Head = 4,
		GroupHead = 6,
		PreferImage = 16,
		OwnerDraw = 32,
		ChildImage = 64,
		VirtualList = 128,
		SmartList = 256,
		ShowTextOnly = 512,
		NeedsDataBinding = 8192,
		NoUndo = 16384
	}

	internal enum ToggleState
	{
		Off = 0,
		On = 1
	}
}
