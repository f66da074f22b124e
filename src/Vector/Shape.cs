/*
 * Shape is the abstract base for vector drawing elements. ParseValue and SetValue turn named
 * attributes, given as strings or typed values under full names or short aliases, into layout,
 * fill, stroke, transform, clip and effect state. Draw and the three-argument GetPath wrap the
 * subclass hooks Paint and the two-argument GetPath: they move to the target's origin, start any
 * effect, apply the render transform and clip, call the hook, then undo each step. Measure and
 * Bounds resolve the size constraint against the space on offer. Pen and brush lifetimes are
 * tracked through the OwnPen flag and the Dispose methods.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	public abstract class Shape : XamlObject
	{
		#region Enums

		/// <summary>
		/// Bits combined in m_flags: NeedsTransform makes Draw and GetPath move to the target's
		/// origin, OwnPen marks m_pen as created by Draw so DisposePen may dispose it, Visible
		/// gates all painting, and PaintAlways calls Paint even with no brush and no pen.
		/// </summary>
		[Flags]
		public enum Flags
		{
			None = 0x0,
			NeedsTransform = 0x2,
			OwnPen = 0x10,
			Visible = 0x20,
			PaintAlways = 0x40,
			Open = 0x80,
		}

		#endregion

		#region Fields

		private bool m_hasBindings;

		protected GraphicsPath m_clip;
		protected PointF m_renderTransformOrigin;

		protected Brush m_brush;
		/// <summary>
		/// When set, Draw creates a brush from this at each call, and that brush is used in place
		/// of m_brush.
		/// </summary>
		public VectorBrush m_drawBrush;

		protected Pen m_pen;
		/// <summary>
		/// When set, Draw creates its pen from this at each call, using m_strokeThickness and
		/// m_strokeAttr, in place of m_pen.
		/// </summary>
		public VectorBrush m_drawPen;

		protected string m_name;
		/// <summary>
		/// Last target passed to Draw or GetPath, exposed through BoundsArrange.
		/// </summary>
		protected RectangleF m_arrrange;

		private StrokeAttributes m_strokeAttr;

		internal Flags m_flags;
		/// <summary>
		/// Multiplied by the opacity passed to Draw, so 0.5 here drawn at 0.8 gives 0.4.
		/// </summary>
		protected float m_alpha;

		// layout data members
		internal UnitPoint m_location;
		internal SizeConstraint m_size;
		internal Transform m_matrixOperations;
		internal DashStyle m_dashStyle;
		internal object m_parentData;
		/// <summary>
		/// Used as four edges: Measure adds Left plus Width across and Top plus Height down, so
		/// Width holds the right margin and Height the bottom one.
		/// </summary>
		internal RectangleF m_margins;
		internal float m_strokeThickness;
		private BitmapEffect m_effect;
		private VectorBrush m_opacityMask;
		private HorizontalAlignment m_horizontalAlignment;
		private VerticalAlignment m_verticalAlignment;

		#endregion

		#region Constructors

		/// <summary>
		/// Visible is always added to the given flags. The default size is 100 percent on both
		/// axes, and the render origin defaults to the centre.
		/// </summary>
		protected Shape(Flags flags)
		{
			m_alpha = 1;
			m_flags = flags | Flags.Visible;

			m_location = new UnitPoint();
			m_size = new SizeConstraint();

			m_size.Width.Value = 100;
			m_size.Width.UnitType = UnitType.Percentage;
			m_size.Height.Value = 100;
			m_size.Height.UnitType = UnitType.Percentage;
			m_margins = RectangleF.Empty;
			m_strokeThickness = 0;
			m_dashStyle = DashStyle.Solid;
			m_renderTransformOrigin = new PointF(0.5f, 0.5f);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false for any name not listed so the caller can handle it. Enum.Parse throws on
		/// names that are not enum members.
		/// </summary>
		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
				case "A":
				case "Opacity":
					m_alpha = VectorUtils.ParseFloat(value);
					return true;
				case "W":
				case "Width":
					m_size.Width = Unit.Parse(value);
					return true;
				case "MaxWidth":
					m_size.MaxWidth = VectorUtils.ParseFloat(value);
					return true;
				case "MinWidth":
					m_size.MinWidth = VectorUtils.ParseFloat(value);
					return true;
				case "H":
				case "Height":
					m_size.Height = Unit.Parse(value);
					return true;
				case "MaxHeight":
					m_size.MaxHeight = VectorUtils.ParseFloat(value);
					return true;
				case "MinHeight":
					m_size.MinHeight = VectorUtils.ParseFloat(value);
					return true;
				case "M":
				case "Margin":
					m_margins = VectorUtils.ParseRectangleF(value);
					return true;
				case "rTO":
				case "RenderTransformOrigin":
					m_renderTransformOrigin = VectorUtils.ParsePointF(value);
					return true;
				case "F":
				case "Fill":
					// Clears m_brush and disposes m_drawBrush first, so only the new colour brush
					// is used.
					DisposeBrush(true);
					m_drawBrush = new SolidColorBrush(VectorUtils.ParseColor(value));
					return true;
				case "S":
				case "Stroke":
					DisposePen(true);
					m_drawPen = new SolidColorBrush(VectorUtils.ParseColor(value));
					return true;
				case "ST":
				case "StrokeThickness":
					m_strokeThickness = VectorUtils.ParseFloat(value);
					return true;
				case "StrokeMiterLimit":
					// Stroke attributes are created on first use and shared by the miter, cap and
					// join cases.
					if (m_strokeAttr == null)
						m_strokeAttr = new StrokeAttributes();
					m_strokeAttr.MiterLimit = VectorUtils.ParseFloat(value);
					return true;
				case "N":
				case "x:Name":
					m_name = value;
					return true;
				case "HA":
				case "HorizontalAlignment":
					m_horizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), value);
					return true;
				case "VA":
				case "VerticalAlignment":
					m_verticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), value);
					return true;
				case "SSC":
				case "StrokeStartLineCap":
					if (m_strokeAttr == null)
						m_strokeAttr = new StrokeAttributes();
					m_strokeAttr.StartLineCap = (PenLineCap)Enum.Parse(typeof(PenLineCap), value);
					return true;
				case "SEC":
				case "StrokeEndLineCap":
					if (m_strokeAttr == null)
						m_strokeAttr = new StrokeAttributes();
					m_strokeAttr.EndLineCap = (PenLineCap)Enum.Parse(typeof(PenLineCap), value);
					return true;
				case "SJ":
				case "StrokeLineJoin":
					if (m_strokeAttr == null)
						m_strokeAttr = new StrokeAttributes();
					m_strokeAttr.LineJoin = (PenLineJoin)Enum.Parse(typeof(PenLineJoin), value);
					return true;
				case "DS":
				case "DashStyle":
					m_dashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), value);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Casts throw if the value has the wrong type. RenderTransform, BitmapEffect, Clip,
		/// OpacityMask and Visible can be set only here, and the Max and Min sizes only through
		/// ParseValue.
		/// </summary>
		public override bool SetValue(string name, object value)
		{
			switch (name)
			{
				case "A":
				case "Opacity":
					m_alpha = (float)value;
					return true;
				case "W":
				case "Width":
					if (value is Unit)
						m_size.Width = (Unit)value;
					else
					{
						// A plain number becomes pixels, so 40 means 40 pixels, while a Unit keeps
						// its own unit type.
						m_size.Width.Value = Convert.ToSingle(value);
						m_size.Width.UnitType = UnitType.Pixel;
					}
					return true;
				case "H":
				case "Height":
					if (value is Unit)
						m_size.Height = (Unit)value;
					else
					{
						m_size.Height.Value = Convert.ToSingle(value);
						m_size.Height.UnitType = UnitType.Pixel;
					}
					return true;
				case "M":
				case "Margin":
					if (value is RectangleF)
						m_margins = (RectangleF)value;
					else
						m_margins = VectorUtils.ParseRectangleF(value.ToString());
					return true;
				case "rT":
				case "RenderTransform":
					m_matrixOperations = (Transform)value;
					return true;
				case "rTO":
				case "RenderTransformOrigin":
					m_renderTransformOrigin = (PointF)value;
					return true;
				case "F":
				case "Fill":
					DisposeBrush(true);
					// A GDI+ Brush is stored as is; any other value must be a VectorBrush.
					Brush brush = value as Brush;
					if (brush != null)
						m_brush = brush;
					else
						m_drawBrush = (VectorBrush)value;
					return true;
				case "S":
				case "Stroke":
					DisposePen(true);
					Pen pen = value as Pen;
					if (pen != null)
					{
						m_pen = pen;
						// The pen comes from outside, so OwnPen is cleared and DisposePen will not
						// dispose it.
						m_flags &= ~Flags.OwnPen;
					}
					else
						m_drawPen = (VectorBrush)value;
					return true;
				case "ST":
				case "StrokeThickness":
					m_strokeThickness = (float)value;
					return true;
				case "BE":
				case "BitmapEffect":
					m_effect = (BitmapEffect)value;
					return true;
				case "c":
				case "Clip":
					m_clip = (GraphicsPath)value;
					return true;
				case "OM":
				case "OpacityMask":
					m_opacityMask = (VectorBrush)value;
					return true;
				case "HA":
				case "HorizontalAlignment":
					m_horizontalAlignment = (HorizontalAlignment)value;
					return true;
				case "VA":
				case "VerticalAlignment":
					m_verticalAlignment = (VerticalAlignment)value;
					return true;
				case "V":
				case "Visible":
					Visible = (bool)value;
					return true;
				case "DS":
				case "DashStyle":
					m_dashStyle = (DashStyle)value;
					return true;
			}
			return false;
		}

		#endregion

		#region Public Properties

		public bool HasBindings
		{
			get { return m_hasBindings; }
			set { m_hasBindings = value; }
		}

		public Brush Fill { get { return m_brush; } }

		public HorizontalAlignment HorizontalAlignment { get { return m_horizontalAlignment; } }
		public VerticalAlignment VerticalAlignment { get { return m_verticalAlignment; } }

		public Unit Width { get { return m_size.Width; } }
		public Unit Height { get { return m_size.Height; } }
		public RectangleF Margin { get { return m_margins; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false for hidden shapes so callers skip all drawing. An effect started here,
		/// named by its type name, must be ended by PostPaint.
		/// </summary>
		protected bool PrePaint(IGraphicsEx gx)
		{
			if (!Visible)
				return false;
			if (m_effect != null)
				gx.StartEffect(m_effect.GetType().Name);
			return true;
		}

		protected void PostPaint(IGraphicsEx gx)
		{
			if (m_effect != null)
				gx.EndEffect();
		}

		/// <summary>
		/// Mirrors Draw but collects a path from the two-argument overload instead of painting.
		/// With no graphics, it calls that overload on the target directly, with no transform or
		/// clip.
		/// </summary>
		public virtual GraphicsPath GetPath(IGraphicsEx gx, ref RectangleF parentTarget, ref RectangleF target)
		{
			GraphicsPath path;
			GraphicsPath clip;
			Matrix oldTransform = null;
			bool hasTransform = false;
			GraphicsRegion oldClip = null;

			m_arrrange = target;
			RectangleF own = target;
			path = null;
			if (gx == null)
				return GetPath(null, ref target);

			// Only shapes flagged NeedsTransform, which paint in their own coordinates, are shifted
			// to their target's location, in the parent's coordinates; their brush, mask and render
			// transform then use the target at 0,0. Others paint in the parent's coordinates.
			if ((m_flags & Flags.NeedsTransform) != 0)
			{
				if (target.Left != 0 || target.Top != 0)
				{
					oldTransform = gx.Transform;
					hasTransform = true;
					gx.TranslateTransform(target.Left, target.Top, MatrixOrder.Prepend);
					own.Location = PointF.Empty;
				}
			}

			if (PrePaint(gx))
			{
				Matrix m1 = null;
				// The origin is passed relative to the centre: the default 0.5,0.5 becomes 0,0,
				// and 0,0 becomes -0.5,-0.5.
				Matrix m2 = Transform.GetMatrix(m_matrixOperations, own, new PointF(m_renderTransformOrigin.X - 0.5f, m_renderTransformOrigin.Y - 0.5f));
				if (m2 != null)
				{
					m1 = gx.Transform;
					// Appending the current transform applies the shape's render transform before
					// whatever transform is already in place.
					m2.Multiply(m1, MatrixOrder.Append);
					gx.Transform = m2;
				}

				if (m_clip != null)
				{
					clip = m_clip;
					if (m2 != null)
					{
						// The clone keeps m_clip untransformed for later calls. It is disposed
						// once the region has been made from it.
						clip = (GraphicsPath)clip.Clone();
						clip.Transform(m2);
					}

					oldClip = gx.Clip;
					gx.Clip = gx.CreateRegion(clip);

					if ((object)clip != (object)m_clip)
					{
						clip.Dispose();
					}
				}

				// The current object is restored after the inner call, but only if one was set
				// before it.
				object savedTag = gx.CurrentObject;

				path = GetPath(gx, ref own);

				if (savedTag != null)
					gx.CurrentObject = savedTag;

				if (m2 != null)
					gx.Transform = m1;

				PostPaint(gx);

				// The region made for this clip is disposed and the previous clip is put back.
				if (m_clip != null)
				{
					gx.Clip.Dispose();
					gx.Clip = oldClip;
				}
			}

			// Restore transform
			if (hasTransform)
				gx.Transform = oldTransform;

			return path;
		}

		/// <summary>
		/// Steps undo in reverse: the render transform is reset after Paint, created brushes, masks
		/// and pens are disposed, PostPaint ends the effect, then the clip and the origin shift are
		/// restored.
		/// </summary>
		public virtual void Draw(IGraphicsEx gx, ref RectangleF parentTarget, ref RectangleF target, float opacity, ShapePaintInfo paintInfo)
		{
			Matrix oldTransform = null;
			bool hasTransform = false;
			float alpha;
			GraphicsRegion oldClip = null;

			m_arrrange = target;
			RectangleF own = target;

			if (gx == null)
			{
				Paint(null, ref target, null, null, paintInfo);
				return;
			}

			if ((m_flags & Flags.NeedsTransform) != 0)
			{
				if (target.Left != 0 || target.Top != 0)
				{
					oldTransform = gx.Transform;
					hasTransform = true;
					gx.TranslateTransform(target.Left, target.Top, MatrixOrder.Prepend);
					own.Location = PointF.Empty;
				}
			}

			if (PrePaint(gx))
			{
				Brush brush;
				Brush penBrush = null;
				Brush opacityMask = null;
				Pen pen;
				bool disposeBrush = false;
				bool disposePen = false;
				bool disposePenBrush = false;
				bool hasOpacityMask = false;
				bool disposeOpacityMask = false;
				bool penBrushCreated = false;
				brush = m_brush;
				pen = m_pen;
				alpha = m_alpha * opacity;

				if (m_drawBrush != null)
				{
					bool brushCreated = false;
					// CreateObject applies alpha and sets disposeBrush when the brush it returns
					// must be disposed after painting; -1 is passed as the thickness for a fill.
					brush = (Brush)m_drawBrush.CreateObject(gx, this, alpha, ref own, -1, null, ref brushCreated, ref disposeBrush);
				}

				if (m_opacityMask != null)
				{
					bool maskCreated = false;
					opacityMask = (Brush)m_opacityMask.CreateObject(gx, this, alpha, ref own, -1, null, ref maskCreated, ref disposeOpacityMask);
					// The mask is applied only when it exists and the target has positive width
					// and height. Its bounds are truncated to whole pixels.
					hasOpacityMask = opacityMask != null && target.Width > 0 && target.Height > 0;
					if (hasOpacityMask)
						gx.ChangeItem(GraphicsItem.OpacityMask, new GraphicsEx.OpacityMaskInfo
						{
							Brush = opacityMask,
							Bounds = new Rectangle((int)own.X, (int)own.Y, (int)own.Width, (int)own.Height)
						});
				}

				if (m_drawPen != null)
				{
					pen = (Pen)m_drawPen.CreateObject(gx, this, alpha, ref own, m_strokeThickness, m_strokeAttr, ref penBrushCreated, ref disposePen);
				}
				else if ((m_strokeAttr != null && m_pen != null && VectorUtils.ShouldApplyStrokeAttributes(m_strokeAttr, m_pen)) ||
					(m_pen != null && m_strokeThickness != m_pen.Width && m_strokeThickness > 0))
				{
					// Rebuilds m_pen from its brush when stroke attributes must be applied, or
					// when a positive thickness differs from the pen's width. A pen of width 1
					// with StrokeThickness 3 becomes a new pen of width 3, and OwnPen is set.
					m_pen = new Pen(m_pen.Brush, m_strokeThickness);
					if (m_strokeAttr != null)
						VectorUtils.ApplyStrokeAttributes(m_pen, m_strokeAttr);
					pen = m_pen;
					m_flags |= Flags.OwnPen;
				}
				else
				{
					m_flags &= ~Flags.OwnPen;
				}

				// The dash style is written onto whichever pen is used, including one supplied
				// through SetValue.
				if (pen != null && pen.DashStyle != m_dashStyle)
					pen.DashStyle = m_dashStyle;

				Matrix m1 = null;
				Matrix m2 = Transform.GetMatrix(m_matrixOperations, own, new PointF(m_renderTransformOrigin.X - 0.5f, m_renderTransformOrigin.Y - 0.5f));
				if (m2 != null)
				{
					m1 = gx.Transform;
					m2.Multiply(m1, MatrixOrder.Append);
					gx.Transform = m2;
				}

				if (m_clip != null)
				{
					GraphicsPath clip = m_clip;
					if (m2 != null)
					{
						clip = (GraphicsPath)clip.Clone();
						clip.Transform(m2);
					}

					oldClip = gx.Clip;
					gx.Clip = gx.CreateRegion(clip);

					if ((object)clip != (object)m_clip)
						clip.Dispose();
				}

				// Paint is skipped when there is neither a brush nor a pen, unless PaintAlways is
				// set.
				if (brush != null || pen != null || (m_flags & Flags.PaintAlways) != 0)
					Paint(gx, ref own, brush, pen, paintInfo);

				if (m2 != null)
					gx.Transform = m1;

				if (brush != null && disposeBrush)
					brush.Dispose();

				if (hasOpacityMask)
				{
					if (disposeOpacityMask)
						opacityMask.Dispose();
					gx.ChangeItem(GraphicsItem.OpacityMask, null);
				}
				else if (opacityMask != null && disposeOpacityMask)
					opacityMask.Dispose();

				if (pen != null)
				{
					// When CreateObject made a brush for the pen, that brush is disposed after the
					// pen and the BrushForPen item is cleared.
					if (penBrushCreated)
					{
						disposePenBrush = true;
						penBrush = pen.Brush;
						gx.ChangeItem(GraphicsItem.BrushForPen, null);
					}

					if (disposePen)
						pen.Dispose();

					if (disposePenBrush)
						penBrush.Dispose();
				}

				PostPaint(gx);

				if (m_clip != null)
				{
					gx.Clip.Dispose();
					gx.Clip = oldClip;
				}
			}

			// Restore transform
			if (hasTransform)
				gx.Transform = oldTransform;
		}

		/// <summary>
		/// Keeps the target's location and resolves only the size against the target.
		/// </summary>
		public virtual RectangleF Bounds(ref RectangleF target)
		{
			return new RectangleF(target.Location, m_size.ResolveSize(target));
		}

		public virtual void Paint(IGraphicsEx g, ref RectangleF target, Brush brush, Pen pen, ShapePaintInfo paintInfo)
		{
		}

		public virtual GraphicsPath GetPath(IGraphicsEx g, ref RectangleF target)
		{
			return null;
		}

		/// <summary>
		/// Resolves against a zero-origin rectangle of the available size, then adds margins. A
		/// resolved width of 50 with Left 4 and Width 6 gives 60.
		/// </summary>
		public virtual SizeF Measure(IGraphicsEx gx, SizeF target)
		{
			SizeF size = m_size.ResolveSize(new RectangleF(0f, 0f, target.Width, target.Height));
			size.Width += m_margins.Left + m_margins.Width;
			size.Height += m_margins.Top + m_margins.Height;
			return size;
		}

		#endregion

		#region Public Properties

		public override RectangleF BoundsArrange { get { return m_arrrange; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Matches only this shape's own name; a null name matches a shape whose name is also null.
		/// </summary>
		public virtual object FindChild(string name)
		{
			if (m_name == name)
				return this;
			return null;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// With disposing false the draw brush is disposed but its reference is kept. m_brush is
		/// only dropped, never disposed, here.
		/// </summary>
		public void DisposeBrush(bool disposing)
		{
			if (m_drawBrush != null)
			{
				m_drawBrush.Dispose();
				if (disposing)
					m_drawBrush = null;
			}
			if (disposing)
				m_brush = null;
		}

		/// <summary>
		/// m_pen is disposed only when OwnPen marks it as created by Draw.
		/// </summary>
		private void DisposePen(bool disposing)
		{
			if (m_drawPen != null)
			{
				m_drawPen.Dispose();
				if (disposing)
					m_drawPen = null;
			}
			if (disposing)
			{
				if (m_pen != null && (m_flags & Flags.OwnPen) != 0)
				{
					m_pen.Dispose();
					m_pen = null;
				}
			}
		}

		/// <summary>
		/// The clip path is disposed only when disposing, and its reference is left in place.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			DisposeBrush(disposing);
			DisposePen(disposing);
			if (disposing && m_clip != null)
				m_clip.Dispose();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Stored as the Visible bit of m_flags. PrePaint reads it to skip drawing.
		/// </summary>
		public bool Visible
		{
			get { return ((m_flags & Flags.Visible) != 0); }
			set
			{
				if (value) m_flags |= Flags.Visible;
				else m_flags &= ~Flags.Visible;
			}
		}


		#endregion
	}
}
