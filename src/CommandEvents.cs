/*
 * Declares the command event delegate, the notification kinds it reports and combinable menu
 * flags.
 */
using System;

namespace SysaVo.WinForms.Internal
{
	public delegate void CommandEventHandler(object sender, CommandsEventArgs e);

	public enum CommandEventNotify
	{
		Click = 0,
		GetSelectorLayout = 1,
		GetItemsCount = 2
	}

	[Flags]
	public enum CommandMenuFlags
	{
		None = 0,
		ExternalHandler = 1,
		TopMenu = 2
	}
}
