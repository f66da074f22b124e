using System.Collections.Generic;

using SysaVo.WinForms;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// A command of a command collection, as the menus and the collection use it.
	/// </summary>
	public interface ICommand
	{
		int Index { get; }
		int ID { get; }
		CommandStates State { get; set; }
		CommandStyles Style { get; }
		string Text { get; set; }
		ISubCommandList SubCommands { get; }
		int ParentIndex { get; }
		bool HasMenuSubItems { get; }
		string ControlTypeName { get; }
		/// <summary>
		/// The number of items the menu shows before it scrolls; -1 sets no limit.
		/// </summary>
		int FixedMenuSize { get; }
		/// <summary>
		/// The id of the menu item whose panel is shown; -1 when none is.
		/// </summary>
		int SelectedItemIndex { get; set; }

		/// <summary>
		/// Adds one menu item per sub command to <paramref name="items"/>; a negative entry puts a separator before the next item.
		/// </summary>
		void FillMenuSubItems(ICommandCollection cmdBar, IList<IContextMenuItem> items, CommandEventHandler handler, bool externalHandler, CommandEventHandler handlerSetup, ICommandContext context);
	}

	/// <summary>
	/// The list of sub commands of a command.
	/// </summary>
	public interface ISubCommandList
	{
		int SelectedIndex { get; set; }
	}
}
