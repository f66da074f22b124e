/*
 * Builds two vector shapes, a straight line and a polygon or polyline, that take their geometry
 * from named attributes and draw themselves through IGraphicsEx. Attribute text comes in through
 * ParseValue, which converts it with VectorUtils, while already-typed values come in through
 * SetValue. Names neither class knows are passed on to the base Shape. Line endpoints are offset
 * by the bounds origin when painted, whereas poly points are drawn as stored, and PolyShape is
 * flagged NeedsTransform.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	internal sealed class LineShape : Shape  // Line
	{
		// Fields
		private PointF m_start, m_end;

		// Constructors
		public LineShape()
			: base(Shape.Flags.Open)
		{
			// Both endpoints start at the origin, so any coordinate never set stays 0.
			m_start = m_end = PointF.Empty;
		}

		// Methods
		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
				case "X1":
					m_start.X = VectorUtils.ParseFloat(value);
					return true;
				case "Y1":
					m_start.Y = VectorUtils.ParseFloat(value);
					return true;
				case "X2":
					m_end.X = VectorUtils.ParseFloat(value);
					return true;
				case "Y2":
					m_end.Y = VectorUtils.ParseFloat(value);
					return true;
				default:
					return base.ParseValue(name, value);
			}
		}

		public override bool SetValue(string name, object value)
		{
			switch (name)
			{
				case "X1":
					// This is an unboxing cast, so the value must be a boxed float; a boxed int or
					// double throws InvalidCastException.
					m_start.X = (float)value;
					return true;
				case "Y1":
					m_start.Y = (float)value;
					return true;
				case "X2":
					m_end.X = (float)value;
					return true;
				case "Y2":
					m_end.Y = (float)value;
					return true;
				default:
					return base.SetValue(name, value);
			}
		}

		public override void Paint(IGraphicsEx graphics, ref RectangleF bounds, Brush brush, Pen pen, ShapePaintInfo info)
		{
			// Each endpoint is shifted by the bounds origin; for example X1 = 2 with bounds.X = 10
			// draws from x = 12.
			graphics.DrawLine(pen, m_start.X+bounds.X, m_start.Y+bounds.Y, m_end.X+bounds.X, m_end.Y+bounds.Y);
		}
	}

	internal sealed class PolyShape : Shape  // Polygon, Polyline
	{
		// Fields
		private PointF[] m_pointsF;
		private Point[] m_points;

		// Constructors
		public PolyShape(bool open)
			: base(Shape.Flags.NeedsTransform)
		{
			// Open selects polyline drawing, without closing back to the first point; without it
			// the points are painted as a polygon.
			if (open)
				m_flags |= Shape.Flags.Open;
		}

		// Methods
		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
				case "Points":
				case "P":
					m_pointsF = VectorUtils.ParsePointsF(value);
					return true;
				default:
					return base.ParseValue(name, value);
			}
		}

		public override bool SetValue(string name, object value)
		{
			switch (name)
			{
				case "Points":
				case "P":
					PointF[] arr = value as PointF[];
					// Any value other than a PointF[] is cast to Point[], so other types throw;
					// null clears the integer points and leaves the float points as they were.
					if (arr == null)
						m_points = (Point[])value;
					else
						m_pointsF = arr;
					break;
				default:
					return base.SetValue(name, value);
			}
			return true;
		}

		public override RectangleF Bounds(ref RectangleF bounds)
	 	{
			// The size comes from the points alone, widened by the stroke thickness; the
			// location is that of the passed-in bounds.
			if (m_pointsF != null)
				return new RectangleF(bounds.Location, VectorUtils.Bounds(m_pointsF, m_strokeThickness).Size);
			if (m_points != null)
				return new RectangleF(bounds.Location, VectorUtils.Bounds(m_points, m_strokeThickness).Size);
			return RectangleF.Empty;
	 	}

		public override void Paint(IGraphicsEx graphics, ref RectangleF bounds, Brush brush, Pen pen, ShapePaintInfo info)
		{
			// Float points take precedence over integer points; both honour the Open flag.
			if (m_pointsF != null)
			{
				if ((m_flags & Shape.Flags.Open) != 0)
				{
					// The open float path still passes the brush to PaintPath, while the open
					// integer branch draws with the pen alone.
					using (GraphicsPath path = new GraphicsPath())
					{
						path.AddLines(m_pointsF);
						graphics.PaintPath(brush, pen, path);
					}
				}
				else
					graphics.PaintPolygon(brush, pen, m_pointsF);
			}
			else if (m_points != null)
			{
				if ((m_flags & Shape.Flags.Open) != 0)
					graphics.DrawPolyLine(pen, m_points);
				else
					graphics.PaintPolygon(brush, pen, m_points);
			}
		}
	}
}
