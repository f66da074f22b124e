using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Shows the menus and drop-downs of commands; the library's caller sets one through <see cref="SysaVo.WinForms.CommandCollection.CmdUI"/>.
	/// </summary>
	public interface ICommandUI
	{
		void ShowMenu(object objSource, Point pt, ICommandCollection cmdBar, ICommand cmd, CommandEventHandler handler, CommandMenuFlags flags, CommandEventHandler handlerSetup, ICommandContext context, EventHandler changing, EventHandler changed, string title);
		void ShowDropDownForm(object objSource, Point pt, Rectangle rc, object objControl);
		Font MenuFont { get; }
		Size MenuCheckSize { get; }
		/// <summary>
		/// True in a process that shows the commands: images load at once and change events are raised.
		/// </summary>
		bool IsClient { get; }
	}
}
