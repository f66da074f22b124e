using System;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// What IGraphicsEx.Smooth antialiases; see GraphicsEx.Smooth for how the bits combine.
	/// </summary>
	[Flags]
	public enum SmoothFlags
	{
		None = 0x00,
		Fill = 0x01,
		Border = 0x02,
		SmoothDefault = 0x04,
		Text = 0x08,
		TextAntiAlias = 0x10,
		TextSystem = 0x20,
	}

	/// <summary>
	/// Items switched by IGraphicsEx.ChangeItem.
	/// </summary>
	public enum GraphicsItem
	{
		OpacityMask,
		BrushForPen,
	}

	/// <summary>
	/// Optional abilities a painter reports through IGraphicsEx.Capabilities.
	/// </summary>
	[Flags]
	public enum GraphicsCapabilities
	{
		None = 0,
	}

	/// <summary>
	/// Options handed to IGraphicsEx.BeginPaint.
	/// </summary>
	[Flags]
	public enum GraphicsPaintFlags
	{
		None = 0,
	}
}
