using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Values equal those of GDI+ LineCap, so a cast converts.
	/// </summary>
	public enum PenLineCap
	{
		Flat = LineCap.Flat,
		Square = LineCap.Square,
		Round = LineCap.Round,
		Triangle = LineCap.Triangle
	}

	/// <summary>
	/// Values equal those of GDI+ LineJoin, so a cast converts.
	/// </summary>
	public enum PenLineJoin
	{
		Miter = LineJoin.Miter,
		Bevel = LineJoin.Bevel,
		Round = LineJoin.Round
	}
}
