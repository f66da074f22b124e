/*
 * Defines vector shapes built from parsed markup properties and child objects. A PathShape paints
 * through a geometry object: a group geometry repeats the same brush and pen over its members, and
 * a rectangle geometry paints one parsed rectangle. ContainerShape wraps child layout in its own
 * transform and clip, restoring the graphics state afterwards. Canvas takes Top and Left values
 * that children attach to it and places each child at that offset plus its margin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal.Vector
{
    internal class PathShape : Shape
    {
        private GeometryBase m_borderBrush;
        
        #region	Constructor
        public PathShape()
            : base(Flags.None)
        {
        }
        #endregion

        #region Public methods

        public GeometryBase Geometry
        {
            get
            {
                return m_borderBrush;
            }
        }

        /// <summary>
        /// Passes the same rectangle as both outer bounds and bounds, at full opacity, with fresh
        /// paint info.
        /// </summary>
        public void RenderPath(IGraphicsEx g, RectangleF rect)
        {
            ShapePaintInfo pi = new ShapePaintInfo();
            Draw(g, ref rect, ref rect, 1.0f, pi);
        }


        public override bool ParseValue(string name, string val)
        {
            return base.ParseValue(name, val);
        }

        /// <summary>
        /// "Geometry" must hold a GeometryBase, or the cast throws. "Brush" is stored as the base
        /// "Fill" value, so the brush later passed to Paint comes from that setting.
        /// </summary>
        public override bool SetValue(string name, object value)
        {
            switch (name)
            {			
                case "Geometry":
                    m_borderBrush = (GeometryBase)value;
                    break;

                case "Brush":
                    return base.SetValue("Fill", value);

                default:
                    return base.SetValue(name, value);
            }
            return true;
        }

        /// <summary>
        /// The rectangle and paint info are not used; the geometry carries its own coordinates.
        /// Geometry must be set before painting.
        /// </summary>
        public override void Paint(IGraphicsEx g, ref RectangleF rect, 
            Brush brush, Pen pen, ShapePaintInfo pi)
        {
            m_borderBrush.DrawFillAndStroke(g, brush, pen);
        }

        #endregion
    }

    #region Shapes

    /// <summary>
    /// Defines a geometry.  
    /// </summary>
    internal abstract class GeometryBase : XamlObject
    {
        /// <summary>
        /// Paints the geometry by using the specified drawing context, Brush, and Pen.
        /// </summary>
        internal abstract void DrawFillAndStroke(IGraphicsEx g, Brush brush, Pen pen);

        protected GeometryBase()
        {
        }
    }

    /// <summary>
    /// Defines a geometry that contains a collection of geometries.
    /// </summary>
    internal class GeometryGroup : GeometryBase, IXamlObject
    {
        private List<GeometryBase> m_objects;

        public GeometryGroup()
        {
            m_objects = new List<GeometryBase>();		
        }

        /// <summary>
        /// Only GeometryBase children are accepted, since the cast throws on anything else. Members
        /// are kept in insertion order.
        /// </summary>
        public override bool AddChild(object child)
        {
            m_objects.Add((GeometryBase)child);
            return true;
        }
        /// <summary>
        /// Routes calls made through the interface to the public override, so both paths share one
        /// list.
        /// </summary>
        bool IXamlObject.AddChild(object child)
		{
			return AddChild(child);
		}

        /// <summary>
        /// Each member is painted in insertion order with the same brush and pen, so later members
        /// paint over earlier ones where they overlap.
        /// </summary>
        internal override void DrawFillAndStroke(IGraphicsEx g, Brush brush, Pen pen)
        {
            foreach(GeometryBase shape in m_objects)
                shape.DrawFillAndStroke(g, brush, pen);
        }
    }

    /// <summary>
    /// Defines a rectangular geometry.
    /// </summary>
    internal class RectangleGeometry : GeometryBase, IXamlObject
    {
        private RectangleF m_rect;

        internal override void DrawFillAndStroke(IGraphicsEx g, Brush brush, Pen pen)
        {
            g.PaintRectangle(brush, pen, m_rect);
        }

        /// <summary>
        /// "Rect" is parsed into the rectangle that gets painted; any other name goes to the base
        /// parser.
        /// </summary>
        public override bool ParseValue(string name, string val)
        {
            switch (name)
            {
                case "Rect":
                    m_rect = VectorUtils.ParseRectangleF(val);
                    break;

                default:
                    return base.ParseValue(name, val);
            }
            return true;
        }
        bool IXamlObject.ParseValue(string name, string val)
		{
			return ParseValue(name, val);
		}

        public RectangleGeometry()
        {
        }
    }


    /// <summary>
    /// Holds a rectangle parsed from its content.
    /// </summary>
    public sealed class Thickness : XamlObject
    {
        private RectangleF m_value;

        public RectangleF Rect
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// The child's text content is parsed as the rectangle, and each call replaces the previous
        /// value.
        /// </summary>
        public override bool AddChild(object child)
        {
            m_value = VectorUtils.ParseRectangleF(child.ToString());
            return true;
        }
    }

    internal abstract class ContainerShape : Shape
    {
        #region Protected member fields

        protected List<Shape> children;
        
        #endregion

        #region	Constructor
        protected ContainerShape()
            : base(Flags.None)
        {
            children = new List<Shape>();
        }
        #endregion

        #region Public methods
        public abstract void ArrangeChildren(IGraphicsEx g, RectangleF rect, 
            float alpha, bool transformed, ShapePaintInfo pi);

        public override bool AddChild(object o)
        {
            children.Add((Shape)o);
            return true;
        }

        public override void Paint(IGraphicsEx g, ref RectangleF rect, 
            Brush brush, Pen pen, ShapePaintInfo pi)
        {
            // Empty.
        }

        // Adjust by the transforms, etc.
        public override void Draw(IGraphicsEx g, ref RectangleF outerBounds, 
            ref RectangleF bounds, float alpha, ShapePaintInfo pi)
        {
            // Set before the visibility check, so the last arranged bounds are stored even when
            // nothing is drawn.
            m_arrrange = bounds;	// It's used while drawing.

            if(!Visible)
                return;

            if(children == null || children.Count == 0)
                return;

            GraphicsRegion oldClip = null;
            Matrix oldMtx = null;

            // Shifts the origin by half a unit on each axis, so an origin of (0.5, 0.5) becomes
            // (0, 0).
            PointF pt = new PointF(m_renderTransformOrigin.X - 0.5f, m_renderTransformOrigin.Y - 0.5f);
            Matrix newMtx = Transform.GetMatrix(m_matrixOperations, bounds, pt);

            if(newMtx != null)
            {
                // Own transform first, then any transform already on the graphics, then a move to
                // the bounds' top-left corner. Children drawn after this must not add that corner
                // offset again (see Canvas.ArrangeChildren).
                oldMtx = g.Transform;
                if(oldMtx != null)
                    newMtx.Multiply(oldMtx, MatrixOrder.Append);

                // Translate the matrix.
                newMtx.Translate(bounds.Left, bounds.Top, MatrixOrder.Append);
                g.Transform = newMtx;
            }

            if(m_clip != null)
            {
                GraphicsPath clip = m_clip;
                if(newMtx != null)
                {
                    // A transformed copy is used so m_clip itself stays in local coordinates for
                    // the next draw. The copy is disposed once the region is made.
                    clip = (GraphicsPath)clip.Clone();
                    clip.Transform(newMtx);
                }

                oldClip = g.Clip;
                g.Clip = g.CreateRegion(clip);

                if(clip != m_clip)
                    clip.Dispose();
            }

            // Opacity multiplies down the tree: a parent alpha of 0.5 and an own alpha of 0.8 give
            // 0.4 to the children.
            ArrangeChildren(g, bounds, alpha * m_alpha, newMtx != null, pi);	// Draw us.

            // Clip and transform are restored in reverse order of setup, and the region created
            // above is disposed.
            if(m_clip != null)
            {
                if(g.Clip != null)
                    g.Clip.Dispose();
                g.Clip = oldClip;
            }

            if(newMtx != null)
                g.Transform = oldMtx;
        }
        /// <summary>
        /// Sets up the same transform as Draw but no clip. The result is whatever BuildPath
        /// returns, which is null unless a subclass overrides it.
        /// </summary>
        public override GraphicsPath GetPath(IGraphicsEx g, 
            ref RectangleF outerBounds, ref RectangleF bounds)
        {
            m_arrrange = bounds;

            if(!Visible || children == null || children.Count == 0)
                return null;

            Matrix oldMatrix = null;

            PointF pt = new PointF(m_renderTransformOrigin.X - 0.5f, m_renderTransformOrigin.Y - 0.5f);
            Matrix newMatrix = Transform.GetMatrix(m_matrixOperations, bounds, pt);

            if(newMatrix != null)
            {
                oldMatrix = g.Transform;
                if(oldMatrix != null)
                    newMatrix.Multiply(oldMatrix, MatrixOrder.Append);

                newMatrix.Translate(bounds.Left, bounds.Top, MatrixOrder.Append);
                g.Transform = newMatrix;
            }

            GraphicsPath path = BuildPath(g, bounds, newMatrix != null);

            if(newMatrix != null)
                g.Transform = oldMatrix;

            return path;
        }
        /// <summary>
        /// Depth-first search: this shape is checked first, then each child subtree in order. The
        /// first match wins.
        /// </summary>
        public override object FindChild(string name)
        {
            if(m_name == name)
                return this;

            if(children == null)
                return null;

            foreach(Shape shape in children)
            {
                object ret = shape.FindChild(name);
                if(ret != null)
                    return ret;
            }

            return null;
        }
        #endregion

        #region Protected methods
        public virtual GraphicsPath BuildPath(IGraphicsEx g, RectangleF rect, bool transformed)
        {
            return null;
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Children are always disposed. The list is cleared only when all is true.
        /// </summary>
        public override void Dispose(bool all)
        {
            base.Dispose(all);

            foreach(Shape shape in children)
            {
                shape.Dispose(all);
            }			

            if(!all)
                return;
            children.Clear();
        }
        #endregion
    }

    internal class Canvas : ContainerShape
    {
        public Canvas()
        {
        }

        /// <summary>
        /// Accepts either prefix, so "C.Top" and "Canvas.Top" both become "Top". Names with neither
        /// prefix go to the base; an unknown name after a prefix returns false.
        /// </summary>
        public override bool HandleChildValue(object shape, string name, object val)
        {
            if(name.StartsWith("C."))
                name = name.Substring(2);
            else if(name.StartsWith("Canvas."))
                name = name.Substring(7);
            else
                return base.HandleChildValue(shape, name, val);

            switch(name)
            {
                case "Top":
                    // Text is parsed into a new Unit. Any other value is converted to float and
                    // written into the existing unit's Value.
                    if(val is string)
                        ((Shape)shape).m_location.Y = Unit.Parse((string)val);
                    else
                        ((Shape)shape).m_location.Y.Value = Convert.ToSingle(val);
                    break;

                case "Left":
                    if(val is string)
                        ((Shape)shape).m_location.X = Unit.Parse((string)val);
                    else
                        ((Shape)shape).m_location.X.Value = Convert.ToSingle(val);
                    break;

                default:
                    return false;
            }
            return true;
        }

        public override void ArrangeChildren(IGraphicsEx g, RectangleF rect, 
            float alpha, bool transformed, ShapePaintInfo pi)
        {
			RectangleF newouter, newbounds;

            // When the container has already translated the graphics to the bounds' corner, the
            // rectangle is reset to start at 0 so children are not moved twice. This changes only
            // the local copy.
            if(transformed)
                rect.X = rect.Y = 0f;

            foreach(Shape shape in children)
            {
                // The outer bounds keep the child's unshifted bounds. The drawing bounds are then
                // moved by the location resolved against the container size, plus the margin
                // offset.
                newbounds = shape.Bounds(ref rect);
                newouter = newbounds;

                newbounds.Offset(shape.m_location.ResolveInSize(rect.Size));
				newbounds.Offset(shape.Margin.Location);
                shape.Draw(g, ref newouter, ref newbounds, alpha, pi);
            }
        }
        
    }
    #endregion
}
