/*
 * Placement choices along each axis, including Center and Stretch, as two enums.
 */
namespace SysaVo.WinForms.Internal.Vector
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Stretch
	}
}
