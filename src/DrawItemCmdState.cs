using System;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The drawing state of a command item. Values are bit flags and may be combined.
	/// </summary>
	[Flags]
	public enum DrawItemCmdState
	{
		None = 0,
		/// <summary>The pointer is over the item.</summary>
		Highlighted = 1,
		/// <summary>The item's command is checked.</summary>
		Checked = 2,
		/// <summary>The item's panel is shown.</summary>
		Selected = 4
	}

	public delegate void DrawItemCmdEventHandler(object sender, DrawItemCmdEventArgs e);

	public delegate void MeasureItemCmdEventHandler(object sender, MeasureItemCmdEventArgs e);

	public delegate void RenderItemCmdEventHandler(object sender, RenderItemCmdEventArgs e);
}
