/*
 * Holds pen stroke settings: line caps, join and miter limit, which starts at -1.
 */
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	public class StrokeAttributes
	{
		public float MiterLimit;
		public PenLineCap StartLineCap;
		public PenLineCap EndLineCap;
		public PenLineJoin LineJoin;

		public StrokeAttributes()
		{
			this.MiterLimit = -1;
		}
	}
}
