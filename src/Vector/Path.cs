/*
 * Three shapes paint into a target rectangle through IGraphicsEx after string values arrive
 * through ParseValue or object values through SetValue. PathShape2 paints a stored GraphicsPath,
 * which can be marked open. EllipseShape paints an ellipse inscribed in the rectangle.
 * RoundedRectShape builds a rounded outline with radii clamped to half the rectangle. When either
 * radius is not positive, it paints a plain rectangle or a line instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    internal sealed class PathShape2 : Shape
    {
        /// <summary>
        /// This is the only shape here that passes Flags.NeedsTransform; the other two pass
        /// Flags.None.
        /// </summary>
        public PathShape2() : base(Flags.NeedsTransform)
        {
        }


        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The null check covers shapes that never received a Data or D key, so they have no
            // path.
            if (disposing && m_path != null)
                m_path.Dispose();
        }


        public override bool ParseValue(string key, string value)
        {
            switch (key)
            {
                case "Open":
                case "O":
                    // bool.Parse throws on text other than true or false. The flag is only ever
                    // set, so a later "false" does not clear an earlier "true".
                    if (bool.Parse(value))
                        m_flags |= Flags.Open;
                    break;
                case "Data":
                case "D":
                    m_path = VectorUtils.ParsePath(value);
                    break;
                default:
                    return base.ParseValue(key, value);
            }
            return true;
        }


        public override bool SetValue(string key, object value)
        {
            switch (key)
            {
                case "Data":
                case "D":
                    // The cast throws unless value is a GraphicsPath. A null value is accepted and
                    // makes Bounds fall back to the base bounds.
                    m_path = (GraphicsPath) value;
                    break;
                default:
                    return base.SetValue(key, value);
            }
            return true;
        }


        public override void Paint(IGraphicsEx graphics, ref RectangleF rc, Brush fill, Pen stroke, ShapePaintInfo spi)
        {
            // The current class is saved and restored after painting. "OpenPolygon" is applied
            // only when no class is already set, so an outer class takes priority.
            var str = graphics.ExtraClass;

            if (string.IsNullOrEmpty(str))
            {
                if ((m_flags & Flags.Open) != 0)
                    graphics.ExtraClass = "OpenPolygon";
            }

            graphics.PaintPath(fill, stroke, m_path);

            graphics.ExtraClass = str;
        }


        /// <summary>
        /// Without a path, the base bounds are used; with one, the stored bound wins unless it is
        /// empty, in which case the path's own size is measured on each call and placed at rc.
        /// </summary>
        public override RectangleF Bounds(ref RectangleF rc)
        {
            if (m_path == null)
                return base.Bounds(ref rc);

            // Example: with rc at (10, 20) and path bounds of 5 by 8 at any position, the result
            // is (10, 20, 5, 8); the path's own offset is dropped.
            if (m_rclBound.IsEmpty)
                return new RectangleF(rc.Location, m_path.GetBounds().Size);

            return m_rclBound;
        }


        private GraphicsPath m_path;
        private RectangleF m_rclBound;
    }


    internal sealed class EllipseShape : Shape
    {
        public EllipseShape() : base(Flags.None)
        {    
        }


        public override void Paint(IGraphicsEx graphics, ref RectangleF rc, Brush fill, Pen stroke, ShapePaintInfo spi)
        {
            // Only rc is used; spi is ignored.
            graphics.PaintEllipse(fill, stroke, rc.X, rc.Y, rc.Width, rc.Height);
        }
    }


    internal sealed class RoundedRectShape : Shape
    {
        public RoundedRectShape() : base(Flags.None)
        {
            // With zero radii, Paint takes the plain rectangle branch until both radii are set
            // positive.
            m_radius = SizeF.Empty;
        }


        public override bool ParseValue(string key, string value)
        {
            switch (key)
            {
                case "RadiusX":
                    m_radius.Width = VectorUtils.ParseFloat(value);
                    break;
                case "RadiusY":
                    m_radius.Height = VectorUtils.ParseFloat(value);
                    break;
                default:
                    return base.ParseValue(key, value);
            }
            return true;
        }


        public override bool SetValue(string key, object value)
        {
            switch (key)
            {
                case "RadiusX":
                    // An unboxing cast needs a boxed float exactly, so a boxed int or double
                    // throws.
                    m_radius.Width = (float) value;
                    break;
                case "RadiusY":
                    m_radius.Height = (float) value;
                    break;
                default:
                    return base.SetValue(key, value);
            }
            return true;
        }


        /// <summary>
        /// Each axis is clamped on its own to half the side, so the two arcs on one side cannot
        /// overlap. Example: rc 100 by 40 with radius 30 by 30 gives 30 by 20.
        /// </summary>
        private SizeF CalculateBounds(RectangleF rc)
        {
            var ret = m_radius;

            if (ret.Width * 2 > rc.Width)
                ret.Width = rc.Width / 2;

            if (ret.Height * 2 > rc.Height)
                ret.Height = rc.Height / 2;

            return ret;
        }


        public override void Paint(IGraphicsEx graphics, ref RectangleF rc, Brush fill, Pen stroke, ShapePaintInfo spi)
        {
            var radius = CalculateBounds(rc);

            if (radius.Width > 0 && radius.Height > 0)
            {
                RectangleF rc2 = rc;
                // rc2 is rc shrunk by the radius on each side; its edges mark where each straight
                // segment meets an arc.
                rc2.Inflate(-radius.Width, -radius.Height);

                // This box is two radii wide and tall and bounds one corner arc. It is moved to
                // each corner in turn.
                RectangleF rcEllipse = new RectangleF(rc.Location, new SizeF(radius.Width * 2, radius.Height * 2));

                GraphicsPath gpPath = new GraphicsPath();
                // The outline runs clockwise: top-left arc, top edge, top-right arc, right edge,
                // bottom-right arc, bottom edge, bottom-left arc. CloseFigure adds the left edge.
                // For rc (0, 0, 100, 40) with radius 10, the top edge runs from x 10 to 90.
                gpPath.AddArc(rcEllipse, 180, 90);
                gpPath.AddLine(rc2.X, rc.Y, rc2.Right, rc.Y);

                rcEllipse.X = rc.Right - rcEllipse.Width;
                gpPath.AddArc(rcEllipse, 270, 90);
                gpPath.AddLine(rc.Right, rc2.Y, rc.Right, rc2.Bottom);

                rcEllipse.Y = rc.Bottom - rcEllipse.Height;
                gpPath.AddArc(rcEllipse, 0, 90);
                gpPath.AddLine(rc2.Right, rc.Bottom, rc2.X, rc.Bottom);

                rcEllipse.X = rc.X;
                gpPath.AddArc(rcEllipse, 90, 90);
                gpPath.CloseFigure();

                graphics.PaintPath(fill, stroke, gpPath);

                // The path is built on every call, so it is disposed here.
                gpPath.Dispose();
                gpPath = null;
                return;
            }

            if (fill != null)
            {
                if (stroke == null)
                {
                    // Smoothing is turned off only for fill-only rectangles. With a stroke, fill
                    // and stroke are painted together under the current smoothing.
                    SmoothFlags sm = graphics.Smooth;
                    graphics.Smooth = SmoothFlags.None;
                    graphics.PaintRectangle(fill, null, rc.X, rc.Y, rc.Width, rc.Height);
                    graphics.Smooth = sm;
                }
                else
                {
                    graphics.PaintRectangle(fill, stroke, rc.X, rc.Y, rc.Width, rc.Height);
                }
            }

            if (stroke == null)
                return;

            // A zero height or width draws a single line, even after a filled rectangle was
            // painted. Otherwise the outline is drawn here only when there is no fill, since the
            // fill branch already stroked it.
            if (rc.Height == 0)
                graphics.DrawLine(stroke, rc.X, rc.Y, rc.Right, rc.Y);
            else if (rc.Width == 0)
                graphics.DrawLine(stroke, rc.X, rc.Y, rc.X, rc.Bottom);
            else if (fill == null)
                graphics.PaintRectangle(null, stroke, rc.X, rc.Y, rc.Width, rc.Height);
        }


        /// <summary>
        /// Width holds the X radius and Height the Y radius.
        /// </summary>
        private SizeF m_radius;
    }
}
