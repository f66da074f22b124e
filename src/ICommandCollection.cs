/*
 * Declares what menus, toolbars and menu items use on a command collection: setup from resources,
 * lookup by id or by index, pushing commands and showing their menus, reserving id ranges, and the
 * hooks that raise its events. In the example, Init is called once with a resource set before any
 * lookup. CommandMenuItem measures through OnMeasureItem, draws through Painter and OnDrawItem,
 * and pushes through ProcessPush.
 */
using System;
using System.Drawing;
using System.Resources;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The commands of a command collection as the menus and toolbars use them.
	/// </summary>
	public interface ICommandCollection
	{
		/// <summary>
		/// The indexer takes a command id; GetCommandFromIndex takes a position instead, as the
		/// demo's button loop does.
		/// </summary>
		ICommand this[int commandId] { get; }
		ICommandPaint Painter { get; set; }
		bool DelayedInit(bool force);
		void Init(ResourceSet resourceSet, int imageWidth, int minId, int maxId, int reservedStart);
		int Merge(ResourceSet resourceSet, int itemCount);
		void Remove(int commandId);
		int GetCommandIndexFromID(int id);
		ICommand GetCommandFromIndex(int index);
		/// <summary>
		/// Returns the id to report for a push and gives the sub item index through the out
		/// parameter; CommandMenuItem builds its CommandsEventArgs from both.
		/// </summary>
		int ProcessPush(object owner, int itemIndex, ICommand command, out int subItemIndex);
		bool PushCommand(object sender, int itemIndex, ICommand cmd, bool fireEvent, ICommandContext ctx);
		void PushCommand(object owner, int itemIndex, ICommand cmd, Point location, Rectangle excludeRect, CommandEventHandler onCmdEvent, CommandMenuFlags cmFlags, EventHandler onDropDown, EventHandler onCloseUp);
		void ShowCommandMenu(ICommand cmd, int itemIndex, object owner, Point location, CommandEventHandler onCmdEvent, CommandMenuFlags flags, ICommandContext context, EventHandler onDropDown, EventHandler onCloseUp, string menuStripName);
		int ReserveCommands(int count);
		void ResetReserved();
		bool IgnoreDirty { get; set; }
		void OnCommandEvent(CommandsEventArgs e);
		void OnCommandChange(object sender, int commandId, int cmdIndex, int oldState, int newState, bool repaintRequired);
		void OnDrawItem(Graphics g, Font font, int itemIndex, int textOffset, int x, int y, int width, int height, DrawItemCmdState state, int commandId);
		void OnMeasureItem(MeasureItemCmdEventArgs e);
		void OnRederItem(RenderItemCmdEventArgs e);
		Image LoadImage(string key);
		bool Interactive { get; set; }
		int GetGroupHead(ICommand command, out int subItemIndex);

		event CommandEventHandler CommandEvent;
		event CommandEventHandler CommandChange;
		event DrawItemCmdEventHandler DrawItem;
		event MeasureItemCmdEventHandler MeasureItem;
		event RenderItemCmdEventHandler RenderItem;
	}
}
