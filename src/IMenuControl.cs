using System;
using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// A panel a <see cref="ContextMenu"/> shows for a command or an item; a UserControl in an assembly beside the library.
	/// </summary>
	public interface IMenuControl
	{
		/// <summary>
		/// Whether the panel's item is listed for the menu's context.
		/// </summary>
		bool ShouldShow(object context);
		void InitializeSubControls();
		/// <summary>
		/// The control the menu was opened for.
		/// </summary>
		object Owner { get; set; }
		void Reset();
		IContextMenuItem MenuItem { get; set; }
		void LoadContext(object context);
		void OnClosed(EventArgs e);
		void SetLocation(Point location);
		ContextMenu ContextMenu { get; set; }
		Size RequiredSize { get; }
		int CommandId { get; set; }
		bool HasDependantWindows { get; }
	}
}
