/*
 * Wraps a System.Drawing Graphics behind a painter interface and forwards drawing, measuring,
 * clipping and transform calls to whichever Graphics is current. That Graphics can be swapped:
 * StartEffect and an opacity-mask ChangeItem push a SavedState and send drawing to an offscreen
 * layer's canvas. EndEffect, or a null mask, pops that state, restores the previous Graphics and
 * composites the layer onto it. While any EmptyLayer is on the stack, nestedBitmapGraphics is
 * above zero and most drawing methods return without drawing. The Smooth flags set the smoothing
 * mode and text hint, and decide whether fills turn anti-aliasing off for their own drawing.
 * Factory methods build painters over images and record which of the Graphics and the image
 * Dispose must free.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SysaVo.WinForms.Internal
{
	public sealed class GraphicsEx : IGraphicsExImage, IGraphicsEx, IDisposable
	{
		/// <summary>
		/// Last value given to Smooth; the getter returns it unchanged.
		/// </summary>
		private SmoothFlags smoothFlags;
		/// <summary>
		/// True only when Smooth asks for anti-aliased borders without anti-aliased fills. The
		/// Paint methods then set smoothing to None around each fill and back to AntiAlias before
		/// the outline.
		/// </summary>
		private bool smooth;

		/// <summary>
		/// The Graphics every call draws on; PushGraphics and PopGraphics replace it while effect
		/// layers are active.
		/// </summary>
		private Graphics graphics;
		
		/// <summary>
		/// Last value given to Clip, returned as is even when it was not a GraphicsNativeRegion and
		/// so did not change the Graphics clip.
		/// </summary>
		private GraphicsRegion clip;

		private Image image;

		/// <summary>
		/// These two flags decide whether Dispose frees the Graphics and the image.
		/// </summary>
		private bool ownGraphics;
		private bool ownImage;

		/// <summary>
		/// Size of the image the painter was built from. Only FromImage(Image, bool) sets it, and
		/// BlurBitmapEffect needs it to be non-empty.
		/// </summary>
		private Size uiSize;

		/// <summary>
		/// Holds the Graphics that was in use before each pushed layer and is created on the first
		/// push. Each pop composites the top layer back onto its saved Graphics.
		/// </summary>
		private Stack<SavedState> layeredGraphics;

		private string								uiXtraClass;

		public Graphics Graphics
		{
			get { return graphics; }
			set { graphics = value; }
		}

#region Construction
		/// <summary>
		/// Wraps an existing Graphics and takes ownership of it, so Dispose will dispose it.
		/// </summary>
		public GraphicsEx(Graphics graphics)
			: this(graphics, true)
		{}
		
		public GraphicsEx(Graphics graphics, bool owner)
		{
			this.Graphics = graphics;
			this.smooth = false; 
			ownGraphics = owner;
		}
		
		public static GraphicsEx FromImage(Image img)
		{
			return FromImage(img, true);
		}
		
		/// <summary>
		/// The painter always owns the Graphics it creates here; ownsImage decides only whether
		/// Dispose also frees img. uiSize is taken from the image so that a blur effect can size
		/// its layer.
		/// </summary>
		public static GraphicsEx FromImage(Image img, bool ownsImage)
		{
			Graphics g = Graphics.FromImage(img);
			GraphicsEx g2 = new GraphicsEx(g, true);

			g2.image = img;
			g2.uiSize = img.Size;
			g2.ownImage = ownsImage;
			return g2;
		}
		/// <summary>
		/// Works like the Image overload but leaves uiSize empty, so a BlurBitmapEffect started on
		/// a metafile painter falls back to an empty layer.
		/// </summary>
		public static GraphicsEx FromImage(Metafile metafile, bool ownsImage)
		{
			Graphics g = Graphics.FromImage((Image)metafile);
			GraphicsEx g2 = new GraphicsEx(g, true);
			
			g2.image = (Image)metafile;
			g2.ownImage = ownsImage;
			
			return g2;
		}
		
		/// <summary>
		/// Makes a painter over a new bitmap of the given size; it owns both the bitmap and its
		/// Graphics.
		/// </summary>
		public static GraphicsEx CreateForImage(Size size)
		{
			return FromImage(new Bitmap(size.Width, size.Height), true);
		}
		
		/// <summary>
		/// Each field is set to null after it is disposed, so a second call does nothing more.
		/// </summary>
		public void Dispose()
		{
			if (ownGraphics)
			{
				if (Graphics != null)
				{
					Graphics.Dispose();
					Graphics = null;
				}
			}

			if (ownImage)
			{
				if (image != null)
				{
					image.Dispose();
					image = null;
				}
			}
		}
		
		/// <summary>
		/// A 1 by 1 bitmap gives a Graphics for measuring text and fonts when no real surface is at
		/// hand.
		/// </summary>
		public static GraphicsEx CreateMeasuringGraphics()
		{
			return FromImage(new Bitmap(1, 1), true);
		}
#endregion
#region ScreenDPI
		/// <summary>
		/// Cache for ScreenDpi. Zero means it has not been read yet, and the field is public, so
		/// other code can preset it.
		/// </summary>
		public static int g_screenDpi = 0;
		public static int ScreenDpi
		{
			get
			{
				// The first read takes the horizontal DPI from a temporary Label's Graphics and
				// stores it; later reads just return the cached number.
				if (g_screenDpi == 0)
				{
					System.Windows.Forms.Label label = new System.Windows.Forms.Label();
					Graphics graphics = label.CreateGraphics();

					if (graphics != null)
						g_screenDpi = (int) graphics.DpiX;
					else
						g_screenDpi = 0;
				
					graphics.Dispose();
					label.Dispose();
				}
				return g_screenDpi;
			}
		}

#endregion
#region LogicalDPI
		/// <summary>
		/// Scales a size given at 96 DPI to the screen DPI with integer arithmetic. At 120 DPI, n =
		/// 10 gives 1200 / 96 = 12, with the fraction dropped. An unknown DPI of 0 leaves n
		/// unchanged.
		/// </summary>
		public static int LogicalToScreen(int n)
		{
			if (ScreenDpi == 96)
				return n;

			if (ScreenDpi == 0)
				return n;

			return (n * ScreenDpi / 96);
		}
#endregion
#region DrawingUtils
		public void PaintRectangle(Brush brush, Pen pen, Rectangle r)
		{
			PaintRectangle(brush, pen, r.X, r.Y, r.Width, r.Height);
		}
		
		public void PaintRectangle(Brush brush, Pen pen, RectangleF r)
		{
			PaintRectangle(brush, pen, r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Without character ranges, a maxWidth of 0 measures the text on one unbounded line, and
		/// any other value wraps it at that width.
		/// </summary>
		public SizeF MeasureString(string s, Font font, int maxWidth, bool useCharacterRanges)
		{
			if (!useCharacterRanges)
			{
				if (maxWidth == 0)
					return Graphics.MeasureString(s, font);

				return Graphics.MeasureString(s, font, maxWidth);
			}

			// With character ranges, a null or empty string measures as SizeF.Empty before any
			// GDI+ objects are created.
			if (string.IsNullOrEmpty(s))
				return SizeF.Empty;

			StringFormat fmt = new StringFormat();
			fmt.Trimming = StringTrimming.None;
			// The whole string is one range, measured inside a fixed 1000 by 1000 box at the
			// origin. The result is the far edge of the text's bounds plus one pixel each way:
			// bounds ending at 42.3, 15.8 give 43.3 by 16.8.
			RectangleF r = new RectangleF(0, 0, 1000, 1000);
			CharacterRange[] ranges = new CharacterRange[1];
			ranges[0] = new CharacterRange(0, s.Length);
			Region[] regions = new Region[1];

			fmt.SetMeasurableCharacterRanges(ranges);
			regions = Graphics.MeasureCharacterRanges(s, font, r, fmt);
			
			r = regions[0].GetBounds(Graphics);
			regions[0].Dispose();
			fmt.Dispose();
			
			return new SizeF(r.Right + 1, r.Bottom + 1);
		}

		public void DrawLine(Pen pen, int x, int y, int x2, int y2)
		{
			// Inside an empty effect layer this call returns without drawing; most methods below
			// open with the same check.
			if (IsBitmapGraphics)
				return;

			Graphics.DrawLine(pen, x, y, x2, y2);
		}
		
		public void DrawLine(Pen pen, float x, float y, float x2, float y2)
		{
			if (IsBitmapGraphics)
				return;

			Graphics.DrawLine(pen, x, y, x2, y2);
		}
		
		public void DrawPolyLine(Pen pen, Point[] points)
		{
			if (IsBitmapGraphics)
				return;

			Graphics.DrawLines(pen, points);
		}

		/// <summary>
		/// The fill is drawn first and the outline second, so the pen draws over the fill's edge.
		/// </summary>
		public void PaintRectangle(Brush brush, Pen pen, int x, int y, int w, int h)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				// When only borders are smoothed, the fill is drawn aliased and AntiAlias is
				// restored for the pen. The polygon, ellipse and pie methods repeat this pattern.
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillRectangle(brush, x, y, w, h);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawRectangle(pen, x, y, w, h);
		}
		
		public void PaintRectangle(Brush brush, Pen pen, float x, float y, float w, float h)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillRectangle(brush, x, y, w, h);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawRectangle(pen, x, y, w, h);
		}
		
		public void PaintRectangles(Brush brush, Pen pen, Rectangle[] rects)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
				Graphics.FillRectangles(brush, rects);

			if (pen != null)
				Graphics.DrawRectangles(pen, rects);
		}
		
		
		public float GetFontHeight(Font font)
		{
			return font.GetHeight(Graphics);
		}

		public void DrawString(string s, Font font, Brush brush, RectangleF r, StringFormat format)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawString(s, font, brush, r, format);
		}

		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawString(s, font, brush, x, y, format);
		}

		public void DrawString(string s, Font font, Brush brush, int x, int y, StringFormat format)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawString(s, font, brush, x, y, format);
		}

		public void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle, PointF ptCenter)
		{
			if (IsBitmapGraphics)
				return;
			
			// Graphics.Transform returns a copy of the matrix, so setting it back at the end
			// undoes both the translation and the rotation.
			Matrix mx = Graphics.Transform;
			
			Graphics.TranslateTransform(ptCenter.X, ptCenter.Y);
			Graphics.RotateTransform(angle);

			// The rectangle is a copy, so moving it relative to the pivot leaves the caller's
			// value alone. With rect (100, 50, 80, 20) and center (100, 50), the text is laid out
			// at (0, 0, 80, 20) and turns about the original point.
			rect.Offset(-ptCenter.X, -ptCenter.Y);
			
			Graphics.DrawString(s, font, brush, rect, format);

			Graphics.Transform = mx;
		}

		/// <summary>
		/// The given point becomes the pivot, and the text is drawn at (0, 0) in the rotated space.
		/// </summary>
		public void DrawStringAngle(string s, Font font, Brush brush, PointF p, StringFormat format, float angle)
		{
			if (IsBitmapGraphics)
				return;
			
			Point p0 = new Point(0, 0);
			Matrix mx = Graphics.Transform;
			
			Graphics.TranslateTransform(p.X, p.Y);
			Graphics.RotateTransform(angle);
			
			Graphics.DrawString(s, font, brush, p0, format);

			Graphics.Transform = mx;
		}

		public void PaintPolygon(Brush brush, Pen pen, Point[] p)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillPolygon(brush, p);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawPolygon(pen, p);
		}
		public void PaintPolygon(Brush brush, Pen pen, PointF[] p)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillPolygon(brush, p);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawPolygon(pen, p);
		}
		
		public void PaintEllipse(Brush brush, Pen pen, int x, int y, int w, int h)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillEllipse(brush, x, y, w, h);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawEllipse(pen, x, y, w, h);
		}
		public void PaintEllipse(Brush brush, Pen pen, float x, float y, float w, float h)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillEllipse(brush, x, y, w, h);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawEllipse(pen, x, y, w, h);
		}
		
		public void DrawArc(Pen pen, int x, int y, int w, int h, double dStartAngle, double dSweepAngle)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawArc(pen, x, y, w, h, (float) dStartAngle, (float) dSweepAngle);
		}
		public void DrawArc(Pen pen, float x, float y, float w, float h, double startAngle, double sweepAngle)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawArc(pen, x, y, w, h, (float) startAngle, (float) sweepAngle);
		}
		
		public void PaintPie(Brush brush, Pen pen, Rectangle r, double startAngle, double sweepAngle)
		{
			if (IsBitmapGraphics)
				return;

			if (brush != null)
			{
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				Graphics.FillPie(brush, r, (float) startAngle, (float) sweepAngle);
				if (smooth)
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}

			if (pen != null)
				Graphics.DrawPie(pen, r, (float) startAngle, (float) sweepAngle);
		}
		
		/// <summary>
		/// A null path returns before anything is drawn, and the fill here keeps the current
		/// smoothing mode.
		/// </summary>
		public void PaintPath(Brush brush, Pen pen, GraphicsPath path)
		{
			if (path == null)
				return;

			if (IsBitmapGraphics)
				return;

			if (brush != null)
				Graphics.FillPath(brush, path);
			if (pen != null)
				Graphics.DrawPath(pen, path);
		}

		public void DrawCurve(Pen pen, Point[] pt, int nStart, int nCount, float fTension)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawCurve(pen, pt, nStart, nCount, fTension);
		}
		
		public void SetOrigin(int x, int y)
		{
			if (IsBitmapGraphics)
				return;

			Graphics.TranslateTransform(x, y);
		}
		
		public void DrawImage(Image image, float x, float y)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawImage(image, x, y);
		}
		/// <summary>
		/// Scales the whole image, measured in pixels, into r.
		/// </summary>
		public void DrawImage(Image image, RectangleF r)
		{
			Debug.Assert(!smooth);
			Graphics.DrawImage(image, r, new RectangleF(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
		}

		public void DrawImage(Image image, float x, float y, RectangleF src)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawImage(image, x, y, src, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// The target rectangle is truncated to integers, so (10.7, 5.2, 40.9, 20.0) becomes (10,
		/// 5, 40, 20). The attributes wrapper passes its Attributes, or null when none is given.
		/// </summary>
		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr)
		{
			if (!IsBitmapGraphics)
			{
				Graphics.DrawImage(image, new Rectangle((int) rTarget.X, (int) rTarget.Y, (int) rTarget.Width, (int) rTarget.Height), x, y, w, h, graphicsUnit, imgAttr == null ? null : imgAttr.Attributes);
				return;
			}
		}

		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawImage(image, rTarget, new RectangleF(x, y, w, h), graphicsUnit);
		}

		/// <summary>
		/// The imageUrl is ignored and the call goes to the overload without it.
		/// </summary>
		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr, string imageUrl)
		{
			Debug.Assert(false);
			DrawImage(image, rTarget, x, y, w, h, graphicsUnit, imgAttr);
		}

		/// <summary>
		/// Turns the text about the point that GetAnglePivot derives from the box and its
		/// alignment.
		/// </summary>
		public void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle)
		{
			if (IsBitmapGraphics)
				return;
			
			DrawStringAngle(s, font, brush, rect, format, angle, GetAnglePivot(rect, format));
		}

		/// <summary>
		/// The pivot that DrawStringAngle without one turns a layout box's text around.
		/// </summary>
		internal static PointF GetAnglePivot(RectangleF rect, StringFormat format)
		{
  			float x;
			float y;
			
			// Near alignment pivots on the left edge only for left-to-right text; right-to-left
			// Near, like Far, falls through to the right edge.
			if ((format.Alignment == StringAlignment.Near) &&
				((format.FormatFlags & StringFormatFlags.DirectionRightToLeft) == 0))
			{
				x = rect.X;
			}
			else if (format.Alignment == StringAlignment.Center)
			{
				// Center alignment adds one pixel to the width before halving: X 10 and Width 99
				// give 10 + 50 = 60.
				x = rect.X + (rect.Width + 1) / 2;
			}
			else
			{
				x = rect.Right;
			}
			
			// The vertical pivot follows LineAlignment in the same way: the top, the middle with
			// the same rounding, or the bottom.
			if (format.LineAlignment == StringAlignment.Near)
			{
				y = rect.Y;
			}
			else if (format.LineAlignment == StringAlignment.Center)
			{
				y = rect.Y + (rect.Height + 1) / 2;
			}
			else
			{
				y = rect.Bottom;
			}

			return new PointF(x, y);
		}
		
		/// <summary>
		/// Draws each edge as its own line, then a closing edge from the last point back to the
		/// first. The array needs at least one point, and a single point gives a zero-length line.
		/// </summary>
		public void DrawPolygonBorder(Pen pen, Point[] p)
		{
			if (IsBitmapGraphics)
				return;
			
			int pointsCount = p.Length;
			for (int i = 1; i < pointsCount; ++i)
			{
				Graphics.DrawLine(pen, p[i - 1].X, p[i - 1].Y, p[i].X, p[i].Y);
			}
			
			Graphics.DrawLine(pen, p[pointsCount - 1].X, p[pointsCount - 1].Y, p[0].X, p[0].Y);
		}
		
		public void DrawImage(Image image, int x, int y)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawImage(image, x, y);
		}

		public void DrawImage(Image image, int x, int y, Rectangle src)
		{
			if (IsBitmapGraphics)
				return;
			
			Graphics.DrawImage(image, x, y, src, GraphicsUnit.Pixel);
		}

		public void DrawImage(Image image, Rectangle rTarget, int x, int y, int w, int h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr)
		{
			if (!IsBitmapGraphics)
			{
				Graphics.DrawImage(image, rTarget, x, y, w, h, graphicsUnit, imgAttr == null ? null : imgAttr.Attributes);
				return;
			}
		}

		public void RenderToolBarCommand(int commandId, ICommandContext context, Rectangle bounds)
		{
			Debug.Assert(false);
		}
		
#endregion
#region Smoothable
		public SmoothFlags Smooth
		{
			get
			{
				return smoothFlags;
			}
			set
			{
				smoothFlags = value;

				// Border turns on AntiAlias, and without Fill it also sets smooth so fills stay
				// aliased; Border with Fill leaves smooth false, so fills are smoothed too. Fill
				// alone leaves the current SmoothingMode as it is. With neither flag,
				// SmoothDefault chooses Default over None.
				smooth = false;
				if ((smoothFlags & (SmoothFlags.Fill | SmoothFlags.Border)) != 0)
				{
					if ((smoothFlags & SmoothFlags.Border) != 0)
					{
						Graphics.SmoothingMode = SmoothingMode.AntiAlias;
						if ((smoothFlags & SmoothFlags.Fill) == 0)
							smooth = true;
					}
				}
				else
					if ((smoothFlags & SmoothFlags.SmoothDefault) != 0)
						Graphics.SmoothingMode = SmoothingMode.Default;
					else
						Graphics.SmoothingMode = SmoothingMode.None;

				// Text hints are checked in order, so TextSystem wins over Text and Text wins over
				// TextAntiAlias. With no text flag, text is drawn single-bit and grid-fitted.
				if ((smoothFlags & SmoothFlags.TextSystem) != 0)
					Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;
				else if ((smoothFlags & SmoothFlags.Text) != 0)
					Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				else if ((smoothFlags & SmoothFlags.TextAntiAlias) != 0)
					Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
				else
					Graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			}
		}
		
#endregion
#region IPainter

	public object CurrentObject
		{
			get
			{
				Debug.Assert(false, "Should not have been called");
				return null;
			}
			set
			{
				Debug.Assert(false, "Should not have been called");
			}
		}
		
		public IPaintDCHost CurrentHost
		{
			get
			{
				Debug.Assert(false, "Should not have been called");
				return null;
			}
			set
			{
				Debug.Assert(false, "Should not have been called");
			}
		}
#endregion
#region Region
		/// <summary>
		/// Regions come back as GraphicsNativeRegion, the only kind the Clip setter applies to the
		/// Graphics.
		/// </summary>
		public GraphicsRegion CreateRegion(RectangleF r)
		{
			return new GraphicsNativeRegion(r);
		}
		public GraphicsRegion CreateRegion(GraphicsPath path)
		{
			return new GraphicsNativeRegion(path);
		}
		
		public GraphicsRegion Clip
		{
			get
			{
				return clip;
			}
			set
			{
				GraphicsNativeRegion r;

				// Null clears the clip, and a GraphicsNativeRegion sets its Region as the clip.
				// Any other region type leaves the Graphics clip unchanged but is still stored.
				switch (value)
				{
				case null:
					Graphics.ResetClip();
					break;
				default:
					r = value as GraphicsNativeRegion;
					if (r != null)
						Graphics.Clip = r.Region;
					break;
				}
				
				clip = value;
			}
		}
#endregion
#region Transform
		public void MultiplyTransform(Matrix matrix, MatrixOrder matrixOrder)
		{
			Graphics.MultiplyTransform(matrix, matrixOrder);
		}
		public void RotateTransform(float angle, MatrixOrder matrixOrder)
		{
			Graphics.RotateTransform(angle, matrixOrder);
		}
		public void ScaleTransform(float sx, float sy, MatrixOrder matrixOrder)
		{
			Graphics.ScaleTransform(sx, sy, matrixOrder);
		}
		public void TranslateTransform(float dx, float dy, MatrixOrder matrixOrder)
		{
			Graphics.TranslateTransform(dx, dy, matrixOrder);
		}
		public void ResetTransform()
		{
			Graphics.ResetTransform();
		}
		
		public Matrix Transform
		{
			get
			{
				return Graphics.Transform;
			}
			set
			{
				Graphics.Transform = value;
			}
		}
#endregion
#region Save/Restore
		/// <summary>
		/// Returns the GraphicsState as an object, and Restore casts it back, so only values
		/// returned by Save may be passed to it.
		/// </summary>
		public object Save()
		{
			return Graphics.Save();
		}
		public void Restore(object state)
		{
			Graphics.Restore((GraphicsState) state);
		}
#endregion

#region IGraphicsEx
		void IGraphicsEx.BeginPaint(IntPtr hDC, Graphics pGraphics, Rectangle rcPaint,  Rectangle viewport, GraphicsPaintFlags flags)
		{
			Debug.Assert(false);
		}
		
		void IGraphicsEx.EndPaint()
		{
			Debug.Assert(false);
		}
		
		/// <summary>
		/// Builds a separate bitmap painter that owns its bitmap and Graphics, so the caller must
		/// dispose it.
		/// </summary>
		IGraphicsExImage IGraphicsEx.BuildPainter(Size size)
		{
			Bitmap img = new Bitmap(size.Width, size.Height);
			
			return GraphicsEx.FromImage(img, true);
		}

		
		GraphicsCapabilities IGraphicsEx.Capabilities
		{
			get
			{
				Debug.Assert(false);
				return GraphicsCapabilities.None;
			}
		}
		/// <summary>
		/// Only OpacityMask is handled: a non-null OpacityMaskInfo starts a mask layer, and null
		/// ends the innermost layer.
		/// </summary>
		void IGraphicsEx.ChangeItem(GraphicsItem type, object param)
		{
			switch (type)
			{
			case GraphicsItem.OpacityMask:
				PaintOpacityMask((OpacityMaskInfo) param);
				break;
			default:
				Debug.Assert(false);
				break;
			}
		}
	

		
		/// <summary>
		/// True while at least one EmptyLayer is on the layer stack.
		/// </summary>
		private bool IsBitmapGraphics
		{
			get { return nestedBitmapGraphics > 0; }
		}

		
		#region Composite Graphics

		/// <summary>
		/// Records the current Graphics together with the new layer, then sends all drawing to the
		/// layer's canvas until the matching PopGraphics.
		/// </summary>
		private void PushGraphics(EffectLayer newLayer)
		{
			SavedState lastState = new SavedState(graphics, newLayer);

			if (layeredGraphics == null)
				layeredGraphics = new Stack<SavedState>();

			layeredGraphics.Push(lastState);
			graphics = newLayer.GetCanvas();
		}
		/// <summary>
		/// Pops the innermost layer and, if it was an EmptyLayer, ends one level of empty nesting.
		/// It restores the saved Graphics, then composites the layer onto it and frees the layer's
		/// bitmap and Graphics. Popping with no layer pushed fails, so each pop must pair with an
		/// earlier push.
		/// </summary>
		private void PopGraphics()
		{
			SavedState lastState = layeredGraphics.Pop();
			if (lastState.GetLayer() is EmptyLayer)
				nestedBitmapGraphics--;

			graphics = lastState.GetGraphics();
			
			lastState.GetLayer().Render(lastState.GetGraphics());
			lastState.ReleaseLayer();
		}

		private void PaintOpacityMask(OpacityMaskInfo omai)
		{
			if (omai != null)
				PushGraphics(new OpacityMaskLayer(omai));
			else
				PopGraphics();
		}

		
		/// <summary>
		/// Pairs a layer with the Graphics that was current when it was pushed, which is where the
		/// layer is rendered on pop.
		/// </summary>
		private class SavedState
		{
			private Graphics graphics;
			private EffectLayer layer;

			public SavedState(Graphics graphics, EffectLayer layer)
			{
				this.graphics = graphics;
				this.layer = layer;
			}

			public Graphics GetGraphics()
			{
				return graphics;
			}

			public EffectLayer GetLayer()
			{
				return layer;
			}

			public void ReleaseLayer()
			{
				layer.ReleaseResources();
			}
		}

		/// <summary>
		/// An offscreen bitmap the size of the bounds, whose Graphics is shifted by minus the
		/// bounds' location so callers keep drawing in the outer surface's coordinates.
		/// </summary>
		private abstract class EffectLayer
		{
			protected Bitmap bitmap;
			protected Graphics surfaceGraphics;

			protected EffectLayer(Rectangle bounds)
			{
				bitmap = new Bitmap(bounds.Width, bounds.Height);
				surfaceGraphics = Graphics.FromImage(bitmap);

				// With bounds (10, 20, 100, 50), a point drawn at (10, 20) lands on the bitmap's
				// pixel (0, 0).
				if (!bounds.Location.IsEmpty)
					surfaceGraphics.TranslateTransform(-bounds.X, -bounds.Y);
			}

			public abstract void Render(Graphics graphics);

			public Graphics GetCanvas()
			{
				return surfaceGraphics;
			}
			public Bitmap GetBitmap()
			{
				return bitmap;
			}

			public virtual void ReleaseResources()
			{
				surfaceGraphics.Dispose();
				bitmap.Dispose();
			}
		}

		private class BlurLayer : EffectLayer
		{
			public BlurLayer(Rectangle bounds)
				: base(bounds)
			{
			}

			/// <summary>
			/// Blurs by shrinking the layer to a third of its size and stretching it back with
			/// bicubic filtering; a 300 by 150 layer passes through 100 by 50. The result is drawn
			/// at (0, 0), which matches the layer's empty origin, and the target's interpolation
			/// mode is restored afterward.
			/// </summary>
			public override void Render(Graphics graphics)
			{
				Bitmap bmp2 = new Bitmap(bitmap.Size.Width / 3, bitmap.Size.Height / 3);
				Graphics g = Graphics.FromImage(bmp2);
				g.InterpolationMode = InterpolationMode.HighQualityBilinear;
				g.DrawImage(bitmap, new RectangleF(0, 0, bmp2.Width, bmp2.Height));
				g.Dispose();

				InterpolationMode oldMode = graphics.InterpolationMode;
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(bmp2, new RectangleF(0, 0, bitmap.Size.Width, bitmap.Size.Height));
				graphics.InterpolationMode = oldMode;

				bmp2.Dispose();
			}
		}

		/// <summary>
		/// Keeps the drawn content in one bitmap and the mask brush, painted over the same bounds,
		/// in another; on render it combines their alpha.
		/// </summary>
		private class OpacityMaskLayer : EffectLayer
		{
			private Bitmap brushBitmap;
			private Point loc;

			public OpacityMaskLayer(OpacityMaskInfo info)
				: base(info.Bounds)
			{
				Rectangle bounds = info.Bounds;
				loc = bounds.Location;

				// The mask bitmap has the same size and the default 32-bit ARGB format as the
				// content bitmap, so both share one stride and pixel layout. It is shifted the
				// same way, so the brush lines up with the content.
				brushBitmap = new Bitmap(bounds.Width, bounds.Height);

				Graphics g = Graphics.FromImage(brushBitmap);
				g.TranslateTransform(-bounds.X, -bounds.Y);
				g.FillRectangle(info.Brush, new Rectangle(loc, info.Bounds.Size));

				g.Dispose();
			}

			public override void Render(Graphics graphics)
			{
				Rectangle lockBounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				BitmapData bitmapData = bitmap.LockBits(lockBounds, ImageLockMode.ReadWrite, bitmap.PixelFormat);
				BitmapData attrData   = brushBitmap.LockBits(lockBounds, ImageLockMode.ReadOnly, brushBitmap.PixelFormat);

				// The first pixel's alpha, inside the buffer however few rows the mask has.
				int probeOffset = 3;

				/* dummy read of the mask bits */
				Marshal.ReadByte(attrData.Scan0, probeOffset);

				for (int yOffset = 0; yOffset < bitmapData.Height; yOffset++)
				{
					for (int xOffset = 0; xOffset < bitmapData.Width; xOffset++)
					{
						// Each pixel is 4 bytes with alpha at byte 3, and one offset serves both
						// bitmaps. Where the content's alpha is nonzero, it is replaced by the
						// mask's alpha; fully clear pixels stay clear.
						int ptrOffset = bitmapData.Stride * yOffset + 4 * xOffset + 3;
						byte dataAlpha = Marshal.ReadByte(bitmapData.Scan0, ptrOffset);
						if (dataAlpha != 0)
						{
							byte attrAlpha = Marshal.ReadByte(attrData.Scan0, ptrOffset);
							byte newAlpha = attrAlpha;
							Marshal.WriteByte(bitmapData.Scan0, ptrOffset, newAlpha);
						}
					}
				}
				bitmap.UnlockBits(bitmapData);
				brushBitmap.UnlockBits(attrData);

				// Drawn at the bounds' location to undo the canvas shift.
				graphics.DrawImage(bitmap, loc);
			}
			
			
			public override void ReleaseResources()
			{
				base.ReleaseResources();
				brushBitmap.Dispose();
			}
		}

		/// <summary>
		/// A 1 by 1 layer that renders nothing. While it is pushed, IsBitmapGraphics is true, so
		/// drawing is skipped and the effect's content is dropped.
		/// </summary>
		private class EmptyLayer : EffectLayer
		{
			public EmptyLayer()
				: base(new Rectangle(0, 0, 1, 1))
			{}

			
			public override void Render(Graphics graphics)
			{
			}
		}

		#endregion
		
		private int nestedBitmapGraphics;

		string IGraphicsEx.ExtraClass
		{
			get { return uiXtraClass; }
			set { uiXtraClass = value; }
		}
		
		/// <summary>
		/// Any name other than BlurBitmapEffect, null included, pushes an empty layer and raises
		/// the nesting count that PopGraphics lowers. Each start needs one EndEffect, and the
		/// method always returns true.
		/// </summary>
		bool IGraphicsEx.StartEffect(string effectName)
		{
			switch (effectName)
			{
			case null:
			default:
				PushGraphics(new EmptyLayer());
				
				nestedBitmapGraphics++;
				break;

			case "BlurBitmapEffect":
				// Without an image's size there is no layer to blur into, so it draws nothing.
				if (uiSize.IsEmpty)
					goto default;

				BlurLayer bg = new BlurLayer(new Rectangle(Point.Empty, uiSize));
				PushGraphics(bg);
				break;
			}
			
			return true;
		}
		
		/// <summary>
		/// Ends the innermost layer, whether StartEffect or an opacity mask began it.
		/// </summary>
		void IGraphicsEx.EndEffect()
		{
			PopGraphics();
		}
		
		void IGraphicsEx.ReleaseObject()
		{
		}
#endregion
		void IGraphicsExImage.SaveImage(System.IO.Stream stream, ImageFormat imgFmt)
		{
			Debug.Assert(false);
			image.Save(stream, imgFmt);
		}
		void IGraphicsExImage.SaveImage(System.IO.Stream stream, ImageCodecInfo info, EncoderParameters encParam)
		{
			Debug.Assert(false);
			image.Save(stream, info, encParam);
		}

		/// <summary>
		/// Holds linear gradient data: two end points, a ColorBlend, an optional transform, and an
		/// opacity that starts at 1.
		/// </summary>
		public sealed class FixedLinearBrush : Brush
		{
			private PointF p0;
			private PointF p1;
			private ColorBlend blend;
			private Matrix mx;
			private float opacity;
		
			public FixedLinearBrush(PointF p1, PointF p2, ColorBlend blend)
			{
				p0 = p1;
				this.p1 = p2;
				this.blend = blend;
				this.opacity = 1.0f;
			}
		
			public PointF Point1 
			{ 
				get {return p0;} 
			}
			public PointF Point2 
			{ 
				get {return p1;} 
			}
		
			public ColorBlend ColorBlend 
			{ 
				get {return blend;} 
			}
		
			public Matrix Transform
			{
				get { return mx; }
				set { mx = value; }
			}
		
			public float Opacity 
			{ 
				get {return opacity;} 
				set {opacity = value;} 
			}

			/// <summary>
			/// The clone shares the same ColorBlend and Matrix objects as the original, so a change
			/// to either object shows in both brushes.
			/// </summary>
			public override object Clone()
			{
				FixedLinearBrush clone = new FixedLinearBrush(p0, p1, blend);
				clone.Transform = mx; 
				clone.Opacity = opacity; 
				return clone;
			}
		
		}
			
			
		/// <summary>
		/// Bounds gives the mask layer's size and offset, and Brush is painted over those bounds to
		/// supply the alpha.
		/// </summary>
		public class OpacityMaskInfo
		{
			public Brush Brush;
			public Rectangle Bounds;
		}

		/// <summary>
		/// Wraps a GDI+ Region that Dispose frees; the Clip setter hands this Region to the
		/// Graphics.
		/// </summary>
		public class GraphicsNativeRegion : GraphicsRegion
		{
			private Region region;
			public GraphicsNativeRegion(RectangleF r)
			{
				region = new Region(r);
			}
			public GraphicsNativeRegion(GraphicsPath path)
			{
				region = new Region(path);
			}
		
			public override void Dispose()
			{
				region.Dispose();
			}

			public Region Region
			{
				get { return region; }
			}
		}
	}
}
