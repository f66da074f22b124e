/*
 * Draws a filled, bordered rectangle that can have rounded corners and holds one child shape. Host
 * property names such as Background, BorderBrush and BorderThickness are passed to the base class
 * as Fill, Stroke and StrokeThickness. Corner radii take effect only once CornerRadius is given.
 * Paint fills and strokes either the rounded path from GetPath or a plain rectangle, then fits the
 * child inside the border, margin and alignment and draws it. Measure returns the child's size
 * plus border and margins.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#pragma warning disable 162

namespace SysaVo.WinForms.Internal.Vector
{
	internal sealed class RoundedRectangleShape: Shape
	{
		private RectangleF			m_corners;
		private bool				m_hasCorners;
		private Shape				m_child;
		/// <summary>
		/// Caps every radius at this fraction of the shorter side. For example, with width 100,
		/// height 40 and 0.2, the cap is min(20, 8) = 8, so a radius of 10 becomes 8.
		/// </summary>
		private float				m_cornerPercent;
		/// <summary>
		/// Can be set only through SetValue. It forces square corners but keeps the stored radii.
		/// </summary>
		private bool				m_cornerDisable;

		public RoundedRectangleShape() : base(Flags.PaintAlways)
		{
			m_corners				= RectangleF.Empty;
			m_cornerPercent			= 0.2f;
		}

		public override bool ParseValue(string id, string str)
		{
			switch(id)
			{
				case "Background":
					return base.ParseValue("Fill", str);
				case "BorderBrush":
					return base.ParseValue("Stroke", str);
				case "BorderThickness":
					return base.ParseValue("StrokeThickness", str);
				case "DashStyle":
					return base.ParseValue("DashStyle", str);
				case "CornerRadius":
				case "CR":
					// Setting the radii is what turns rounding on. CornerPercent alone changes
					// nothing.
					m_corners			= VectorUtils.ParseRectangleF(str);
					m_hasCorners		= true;
					break;
				case "CornerPercent":
				case "CP":
					m_cornerPercent		= VectorUtils.ParseFloat(str);
					break;
				default:
					return base.ParseValue(id, str);
			}
			return true;
		}

		public override bool SetValue(string id, object param)
		{
			switch(id)
			{
				case "Background":
					return base.SetValue("Fill", param);
				case "BorderBrush":
					return base.SetValue("Stroke", param);
				case "BorderThickness":
					return base.SetValue("StrokeThickness", param);
				case "CornerRadius":
				case "CR":
					// The value is unboxed directly, so anything that is not a RectangleF throws
					// InvalidCastException.
					m_corners			= (RectangleF)param;
					m_hasCorners		= true;
					break;
				case "CornerPercent":
				case "CP":
					m_cornerPercent		= (float)param;
					break;
				case "CornerDisable":
				case "CD":
					m_cornerDisable		= (bool)param;
					break;
				default:
					return base.SetValue(id, param);
			}
			return true;
		}

		public override bool AddChild(object child)
		{
			// Holds a single child, so a later call replaces the earlier one.
			m_child = (Shape)child;
			return true;
		}

		public override void Paint(IGraphicsEx g, ref RectangleF r, Brush fill, Pen stroke, ShapePaintInfo info)
		{
			float w = r.Width, h = r.Height;

			// An empty or negative size returns here, so the child is not drawn either.
			if(w <= 0 || h <= 0)
				return;

			float x = r.X, y = r.Y;

			if(g != null)
			{
				if(m_hasCorners && !m_cornerDisable)
				{
					GraphicsPath path	= GetPath(g, ref r);
					g.PaintPath(fill, stroke, path);
					path.Dispose();
				}
				else
				{
					if(fill != null)
					{
						if(stroke == null)
						{
							// Smoothing is off only for the fill-only rectangle, and the previous
							// flags are restored afterwards.
							SmoothFlags smooth	= g.Smooth;
							g.Smooth			= SmoothFlags.None;
							g.PaintRectangle(fill, (Pen)null, x, y, w, h);
							g.Smooth			= smooth;
						}
						else if(h >= 1 && w >= 1)
							g.PaintRectangle(fill, stroke, x, y, w, h);
					}

					if(stroke != null)
					{
						if(h == 0)
							g.DrawLine(stroke, x, y, x + w, y);
						else if(w == 0)
							g.DrawLine(stroke, x, y, x, y + h);
						else if(fill == null)
							g.PaintRectangle((Brush)null, stroke, x, y, w, h);
					}
				}
			}

			if(m_child != null)
			{
				RectangleF rc		= r;

				float thickness		= m_strokeThickness;
				// Without graphics and with no stroke, the layout insets 1 per side. This matches
				// the 2-unit minimum border that Measure adds.
				if(g == null && thickness == 0)
					thickness		= 1;
				rc.Inflate(-thickness, -thickness);

				rc					= VectorUtils.ApplyMargin(rc, m_child.Margin);

				SizeF size			= m_child.m_size.ResolveSize(rc);

				if(size.Width != rc.Width)
				{
					// Left alignment leaves X alone. With Center, a 100-wide slot and a 60-wide
					// child, X moves right by 20.
					switch(m_child.HorizontalAlignment)
					{
						case HorizontalAlignment.Center:
							rc.X	+= (rc.Width - size.Width) / 2;
							break;
						case HorizontalAlignment.Right:
							rc.X	= rc.Right - size.Width;
							break;
					}
				}

				if(size.Height != rc.Height)
				{
					switch(m_child.VerticalAlignment)
					{
						case VerticalAlignment.Center:
							rc.Y	+= (rc.Height - size.Height) / 2;
							break;
						case VerticalAlignment.Bottom:
							rc.Y	= rc.Bottom - size.Height;
							break;
					}
				}

				rc.Width			= size.Width;
				rc.Height			= size.Height;

				// The outer bounds r go to the child together with its own laid-out box rc.
				m_child.Draw(g, ref r, ref rc, 1, info);
			}
		}

		public override GraphicsPath GetPath(IGraphicsEx g, ref RectangleF r)
		{
			GraphicsPath			path;

			float x					= r.X;
			float y					= r.Y;
			float w					= r.Width;
			float h					= r.Height;

			if(w <= 0 || h <= 0)
				return null;

			path					= new GraphicsPath();

			if(!m_hasCorners || m_cornerDisable)
			{
				path.AddRectangle(r);
				return path;
			}

			RectangleF corners		= m_corners;

			// The radius cap is taken from the smaller of width and height, so no radius can
			// exceed either side's share.
			float side				= Math.Min(w * m_cornerPercent, h * m_cornerPercent);

			if(corners.X > side)	//	Top-left
				corners.X			= side;
			if(corners.Y > side)	//	Top-right
				corners.Y			= side;

			if(corners.Width > side)	//	Bottom-right
				corners.Width		= side;
			if(corners.Height > side)//	Bottom-left
				corners.Height		= side;

			float right				= x + w;
			float bottom			= y + h;

			// RectangleF is reused as four radii, not a rectangle: X is top-left, Y top-right,
			// Width bottom-right, Height bottom-left. Each arc box is twice the radius.
			RectangleF rcArc		= new RectangleF(x, y, corners.X * 2, corners.X * 2);

			float right2			= right	 - corners.Y;
			float bottom2			= bottom - corners.Width;

			if(corners.X != 0)
				path.AddArc(rcArc, 180, 90);

			// The top edge runs between the top-left and top-right arcs. When a radius is 0, the
			// line meets the corner exactly.
			path.AddLine(x + corners.X, y, right2, y);

			if(corners.Y != 0)
			{
				// The box starts at right - 2 * radius and is 2 * radius wide, so it ends at the
				// right edge.
				rcArc.X				= right2 - corners.Y;
				rcArc.Size			= new SizeF(corners.Y * 2, corners.Y * 2);
				path.AddArc(rcArc, 270, 90);
			}

			path.AddLine(right, y + corners.Y, right, bottom2);
			// This is set outside the following if, so the bottom edge below still starts at the
			// right corner when the bottom-right radius is 0.
			rcArc.X					= right - corners.Width;

			if(corners.Width != 0)
			{
				rcArc.Y				= bottom2 - corners.Width;
				rcArc.Size			= new SizeF(corners.Width * 2, corners.Width * 2);
				// The arc box runs from right - 2 * radius to right, and from bottom - 2 * radius
				// to bottom.
				path.AddArc(rcArc.X - corners.Width, rcArc.Y, rcArc.Width, rcArc.Height, 0, 90);
			}

			path.AddLine(rcArc.X, bottom, x + corners.Height, bottom);

			if(corners.Height != 0)
			{
				rcArc.X				= x;
				rcArc.Y				= bottom - corners.Height * 2;
				rcArc.Size			= new SizeF(corners.Height * 2, corners.Height * 2);
				path.AddArc(rcArc, 90, 90);
			}

			// Closing the figure adds the left edge back to the start of the top-left arc.
			path.CloseFigure();

			return path;
		}

		public override SizeF Measure(IGraphicsEx g, SizeF sizeAvailable)
		{
			SizeF size				= SizeF.Empty;

			if(m_child != null)
				size				= m_child.Measure(g, sizeAvailable);

			// Counts the border on both sides, with a minimum of 2 when there is no stroke. For
			// example, a 50x20 child with thickness 1 and no margins measures 52x22.
			float extra				= m_strokeThickness * 2;

			if(extra == 0)
				extra				= 2;

			// The Width and Height of m_margins act as the right and bottom margins here.
			size.Width				+= extra + m_margins.Left + m_margins.Width;
			size.Height				+= extra + m_margins.Top + m_margins.Height;

			return size;
		}

		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if(m_child != null)
			{
				// The child is disposed along with this shape.
				m_child.Dispose(disposing);
			}
		}

		public override object FindChild(string name)
		{
			// This shape's own name is checked first, and only then is the search passed to the
			// child.
			if(name == m_name)
				return this;
			if(m_child != null)
				return m_child.FindChild(name);
			return null;
		}
	}
}
