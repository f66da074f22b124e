/*
 * Kinds of length units that Unit parses from and prints as text.
 */
namespace SysaVo.WinForms.Internal.Vector
{
	public enum UnitType
	{
		Pixel,
		Auto,
		Percentage,
		Star
	}
}
