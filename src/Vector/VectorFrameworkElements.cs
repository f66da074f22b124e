/*
 * Gradient definitions are read from attribute name/value pairs, turned into per-shape geometry,
 * and built into GDI+ brushes. GradientStop holds one colour stop, and SplitStops turns a stop
 * list into the parallel colour and offset arrays a ColorBlend needs. The linear and radial specs
 * each store their own coordinates in relative 0..1 units by default. CreateGradientState maps
 * those units into a shape's bounds, and CreateBrush reads that state to build the brush. The
 * radial CreateBrush casts the state to RadialBounds, so it needs the state built by its own
 * CreateGradientState.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace SysaVo.WinForms.Internal.Vector
{
	internal sealed class GradientStop : XamlObject, IXamlObject
	{
		private float offset;
		private Color color;
		/// <summary>
		/// This flag becomes true only when a colour is assigned through SetValue; ParseValue never
		/// sets it.
		/// </summary>
		private bool opacitySet;
		private float opacity;
		public GradientStop()
		{
			this.color = Color.Empty;
			this.offset = 0f;
			this.opacity = 1f;
		}
		public GradientStop(float offset, Color color)
		{
			this.offset = offset;
			this.color = color;
			this.opacity = 1f;
		}
		public float GetOffset()
		{
			return this.offset;
		}
		public Color GetColor()
		{
			return this.color;
		}
		internal bool GetOpacitySet()
		{
			return this.opacitySet;
		}
		/// <summary>
		/// Both output arrays match the input's length and order, so an empty stop array gives two
		/// empty arrays.
		/// </summary>
		public static void SplitStops(GradientStop[] stops, out Color[] colors, out float[] offsets)
		{
			int count = stops.Length;
			colors = new Color[count];
			offsets = new float[count];
			for (int i = 0; i < count; i++)
			{
				GradientStop stop = stops[i];
				colors[i] = stop.GetColor();
				offsets[i] = stop.GetOffset();
			}
		}
		/// <summary>
		/// Short one-letter and full attribute names are both accepted. A parsed Opacity does not
		/// change the colour here; it only takes effect when a colour is later assigned through
		/// SetValue.
		/// </summary>
		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
			case "O":
			case "Offset":
				this.offset = VectorUtils.ParseFloat(value);
				return true;
			case "C":
			case "Color":
				this.color = VectorUtils.ParseColor(value);
				return true;
			case "A":
			case "Opacity":
				this.opacity = VectorUtils.ParseFloat(value);
				return true;
			}
			return false;
		}
		bool IXamlObject.ParseValue(string name, string value)
		{
			return this.ParseValue(name, value);
		}
		/// <summary>
		/// Opacity must be set before the colour for it to apply. For example, opacity 0.5 turns
		/// any colour into alpha (int)127.5 = 127 with R, G and B kept.
		/// </summary>
		public override bool SetValue(string name, object value)
		{
			if (name == "C" || name == "Color")
			{
				this.color = (Color)value;
				// At opacity 1 the colour's own alpha is kept. Otherwise the alpha is replaced
				// rather than multiplied, and it must land in 0..255 or Color.FromArgb throws.
				if (this.opacity != 1f)
				{
					this.color = Color.FromArgb((int)(this.opacity * 255f), (int)this.color.R, (int)this.color.G, (int)this.color.B);
				}
				this.opacitySet = true;
				return true;
			}
			return base.SetValue(name, value);
		}
		bool IXamlObject.SetValue(string name, object value)
		{
			return this.SetValue(name, value);
		}
	}
	internal sealed class LinearGradientSpec : GradientBrush
	{
		/// <summary>
		/// True only when MappingMode is exactly "Absolute"; any other value keeps coordinates
		/// relative to the bounds.
		/// </summary>
		private bool isAbsolute;
		private WrapMode wrapMode;
		/// <summary>
		/// Lets the brush keep the GDI+ default wrap mode unless one was parsed.
		/// </summary>
		private bool wrapModeSet;
		/// <summary>
		/// The default runs diagonally from the top-left to the bottom-right corner of the bounds.
		/// </summary>
		public LinearGradientSpec()
		{
			this.StartPoint = new PointF(0f, 0f);
			this.EndPoint = new PointF(1f, 1f);
		}
		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
			case "S":
			case "StartPoint":
				this.StartPoint = VectorUtils.ParsePointF(value);
				return true;
			case "E":
			case "EndPoint":
				this.EndPoint = VectorUtils.ParsePointF(value);
				return true;
			case "M":
			case "MappingMode":
				this.isAbsolute = (value == "Absolute");
				return true;
			case "W":
			case "WrapMode":
				// Enum.Parse here is case-sensitive and throws on a name WrapMode does not define.
				this.wrapMode = (WrapMode)Enum.Parse(typeof(WrapMode), value);
				this.wrapModeSet = true;
				return true;
			}
			return base.ParseValue(name, value);
		}
		public override bool SetPropertyValue(string name, object value)
		{
			return base.SetPropertyValue(name, value);
		}
		/// <summary>
		/// The first case that matches wins: an empty blend gives no brush, and a single colour
		/// gives a solid brush. Custom stops give a fixed linear brush, a zero-length line gives a
		/// solid start colour, and anything else gives a LinearGradientBrush.
		/// </summary>
		public override Brush CreateBrush(IGraphicsEx graphics, ColorBlend blend, GradientState state, Matrix transform, float opacity)
		{
			PointF start = state.WorkingStart;
			PointF end = state.WorkingEnd;
			if (blend != null)
			{
				Color[] colors = blend.Colors;
				if (colors.Length == 0)
				{
					return null;
				}
				if (colors.Length == 1)
				{
					return new SolidBrush(colors[0]);
				}
			}
			// This path takes the opacity argument, but it ignores the parsed wrap mode.
			if (state.HasCustomStops)
			{
				GraphicsEx.FixedLinearBrush fixedLinearBrush = new GraphicsEx.FixedLinearBrush(start, end, blend);
				if (transform != null)
				{
					fixedLinearBrush.Transform = transform;
				}
				fixedLinearBrush.Opacity = opacity;
				return fixedLinearBrush;
			}
			// A line with identical ends has no direction, so the start colour fills the shape.
			if (start == end)
			{
				return new SolidBrush(state.StartColor);
			}
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush(start, end, state.StartColor, state.EndColor);
			if (this.wrapModeSet)
			{
				linearGradientBrush.WrapMode = this.wrapMode;
			}
			if (blend != null)
			{
				// A blend replaces the two-colour start/end interpolation with the full stop list.
				linearGradientBrush.InterpolationColors = blend;
			}
			if (transform != null)
			{
				linearGradientBrush.Transform = transform;
			}
			return linearGradientBrush;
		}
		/// <summary>
		/// With bounds (10,20,100,50) and the default points, start maps to (10,20) and end to
		/// (110,70). In absolute mode the raw points become the working ends, while the state is
		/// still constructed with the mapped ones.
		/// </summary>
		protected override GradientState CreateGradientState(IGraphicsEx graphics, Shape shape, ref RectangleF bounds)
		{
			PointF start = new PointF(this.StartPoint.X * bounds.Width + bounds.Left, this.StartPoint.Y * bounds.Height + bounds.Top);
			PointF end = new PointF(this.EndPoint.X * bounds.Width + bounds.Left, this.EndPoint.Y * bounds.Height + bounds.Top);
			GradientState state = new GradientState(this, start, end);
			if (this.isAbsolute)
			{
				state.WorkingStart = this.StartPoint;
				state.WorkingEnd = this.EndPoint;
			}
			else
			{
				state.WorkingStart = start;
				state.WorkingEnd = end;
			}
			state.HasFixedBrush = true;
			return state;
		}
	}
	/// <summary>
	/// The defaults describe an ellipse centred in the bounds that touches all four sides.
	/// </summary>
	internal sealed class RadialGradientSpec : GradientBrush
	{
		public PointF Center;
		public float RadiusX;
		public float RadiusY;
		public RadialGradientSpec()
		{
			this.Center = new PointF(0.5f, 0.5f);
			this.RadiusX = 0.5f;
			this.RadiusY = 0.5f;
			this.IsMirrored = true;
		}
		/// <summary>
		/// Unlike the linear spec, only full attribute names are recognised. GradientOrigin is
		/// accepted but its value is discarded.
		/// </summary>
		public override bool ParseValue(string name, string value)
		{
			if (name == "GradientOrigin")
			{
				return true;
			}
			if (name == "Center")
			{
				this.Center = VectorUtils.ParsePointF(value);
				return true;
			}
			if (name == "RadiusX")
			{
				this.RadiusX = VectorUtils.ParseFloat(value);
				return true;
			}
			if (name == "RadiusY")
			{
				this.RadiusY = VectorUtils.ParseFloat(value);
				return true;
			}
			return base.ParseValue(name, value);
		}
		public override bool SetPropertyValue(string name, object value)
		{
			if (name == "Center")
			{
				this.Center = (PointF)value;
				return true;
			}
			if (name == "RadiusX")
			{
				this.RadiusX = Convert.ToSingle(value);
				return true;
			}
			if (name == "RadiusY")
			{
				this.RadiusY = Convert.ToSingle(value);
				return true;
			}
			return base.SetPropertyValue(name, value);
		}
		/// <summary>
		/// WorkingStart is the top-left corner of the ellipse's box. With bounds (0,0,200,100) and
		/// the defaults, the radii are 100 and 50, and the ellipse spans (0,0) to (200,100).
		/// </summary>
		public override Brush CreateBrush(IGraphicsEx graphics, ColorBlend blend, GradientState state, Matrix transform, float opacity)
		{
			RadialBounds radialBounds = (RadialBounds)state;
			float width = radialBounds.RadiusX * 2f;
			float height = radialBounds.RadiusY * 2f;
			// A zero or negative radius yields no brush instead of a degenerate ellipse.
			if (width <= 0f || height <= 0f)
			{
				return null;
			}
			GraphicsPath graphicsPath = new GraphicsPath();
			graphicsPath.AddEllipse(state.WorkingStart.X, state.WorkingStart.Y, width, height);
			PathGradientBrush pathGradientBrush = new PathGradientBrush(graphicsPath);
			// The centre is set explicitly only when the working corners differ from the original
			// ones. It is then pinned to the middle of the working ellipse.
			if (state.WorkingStart != state.OriginalStart || state.WorkingEnd != state.OriginalEnd)
			{
				PointF center = new PointF(state.WorkingStart.X + radialBounds.RadiusX, state.WorkingStart.Y + radialBounds.RadiusY);
				pathGradientBrush.CenterPoint = center;
			}
			pathGradientBrush.InterpolationColors = blend;
			if (transform != null)
			{
				pathGradientBrush.Transform = transform;
			}
			// The path is needed only to build the brush and is disposed before returning.
			graphicsPath.Dispose();
			return pathGradientBrush;
		}
		protected override GradientState CreateGradientState(IGraphicsEx graphics, Shape shape, ref RectangleF bounds)
		{
			// Length equals radiusX, so Offset is always zero and Scale equals the horizontal
			// radius.
			float length = bounds.Width * this.RadiusX;
			float radiusX = length;
			float radiusY = bounds.Height * this.RadiusY;
			RadialBounds radialBounds = new RadialBounds(this, radiusX, radiusY);
			float centerX = bounds.Left + bounds.Width * this.Center.X;
			float centerY = bounds.Top + bounds.Height * this.Center.Y;
			radialBounds.WorkingStart = new PointF(centerX - radiusX, centerY - radiusY);
			radialBounds.WorkingEnd = new PointF(centerX + radiusX, centerY + radiusY);
			radialBounds.Length = length;
			radialBounds.Scale = radiusX;
			radialBounds.Offset = radiusX - length;
			return radialBounds;
		}
		/// <summary>
		/// Carries the radii in the bounds' units so that CreateBrush can size the ellipse.
		/// </summary>
		internal class RadialBounds : GradientState
		{
			public float RadiusX;
			public float RadiusY;
			public RadialBounds(GradientBrush owner, float radiusX, float radiusY) : base(owner)
			{
				this.RadiusX = radiusX;
				this.RadiusY = radiusY;
			}
		}
	}
}
