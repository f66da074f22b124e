using System;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Options for DataTemplate.Paint, carried to every shape in ShapePaintInfo.
	/// </summary>
	[Flags]
	public enum DataTemplatePaintFlags
	{
		None = 0
	}
}
