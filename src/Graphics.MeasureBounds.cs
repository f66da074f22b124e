/*
 * Implements the IGraphicsEx drawing surface so that nothing is painted, and keeps instead the
 * smallest integer rectangle that encloses every shape, image and string passed to it. Each
 * drawing call turns its geometry into points or rectangles and feeds them to ExpandBounds, which
 * grows the shared fBounds field. Text is measured with a real Graphics, which is created lazily
 * for measuring or supplied through the Graphics property. The measured box is then placed around
 * an anchor according to the StringFormat alignments, and for rotated text the four rotated
 * corners are added. Bounds only grows until ResetBounds clears it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using CommandID=System.Int32;

namespace SysaVo.WinForms.Internal
{
	public sealed class MeasureBoundsGraphics: IGraphicsEx, IDisposable
	{
		/// <summary>
		/// Accumulated extent in the caller's coordinates, not passed through the Graphics
		/// transform. Rectangle.Empty means no point has been seen yet.
		/// </summary>
		Rectangle fBounds;
		/// <summary>
		/// Wrapper around the Graphics used for measuring, clipping, save/restore and transforms.
		/// It is null until the Graphics property is first read or assigned.
		/// </summary>
		IGraphicsEx fGraphics;
		Point fOrigin;
		GraphicsRegion fClip;
		string fExtraClass;

		public MeasureBoundsGraphics()
		{
		}

		/// <summary>
		/// Adds the top-left and bottom-right corners, so the box from (x,y) to (x+w,y+h) is
		/// enclosed.
		/// </summary>
		void ExpandBounds(int x, int y, int w, int h)
		{
			ExpandBounds(x, y);
			ExpandBounds(x+w, y+h);
		}

		void ExpandBounds(float x, float y, float w, float h)
		{
			ExpandBounds(x, y);
			ExpandBounds(x+w, y+h);
		}

		void ExpandBounds(Rectangle r)
		{
			ExpandBounds(r.Left, r.Top);
			ExpandBounds(r.Right, r.Bottom);
		}

		void ExpandBounds(RectangleF r)
		{
			ExpandBounds(r.Left, r.Top);
			ExpandBounds(r.Right, r.Bottom);
		}

		void ExpandBounds(Point p)
		{
			ExpandBounds(p.X, p.Y);
		}

		void ExpandBounds(PointF p)
		{
			ExpandBounds(p.X, p.Y);
		}

		/// <summary>
		/// The casts to int truncate toward zero, so 3.9 becomes 3 and -2.7 becomes -2.
		/// </summary>
		void ExpandBounds(float x, float y)
		{
			ExpandBounds((int)x, (int)y);
		}

		/// <summary>
		/// The first point seeds a 1x1 rectangle, and later points stretch it one edge at a time.
		/// Example: (10,20) gives (10,20,1,1), then (5,30) gives Width 1+5=6 and X=5, and Height
		/// 1+(30-21)=10, so Bottom is 30. A point equal to Right or Bottom changes nothing.
		/// </summary>
		void ExpandBounds(int x, int y)
		{
			// Rectangle.IsEmpty needs X, Y, Width and Height all zero, so any rectangle that has
			// been seeded never counts as empty again.
			if (fBounds.IsEmpty)
			{
				fBounds = new Rectangle(x, y, 1, 1);
				return;
			}

			if (x < fBounds.Left)
			{
				fBounds.Width += fBounds.X - x;
				fBounds.X = x;
			}

			if (y < fBounds.Top)
			{
				fBounds.Height += fBounds.Y - y;
				fBounds.Y = y;
			}

			if (x > fBounds.Right)
				fBounds.Width += x - fBounds.Right;

			if (y > fBounds.Bottom)
				fBounds.Height += y - fBounds.Bottom;
		}

		public Rectangle Bounds
		{
			get	{ return fBounds; }
		}

		public void ResetBounds()
		{
			fBounds = Rectangle.Empty;
		}

		/// <summary>
		/// Reading the property with no Graphics set builds a measuring Graphics through
		/// GraphicsEx.CreateMeasuringGraphics. The first assignment wraps the value in a new
		/// GraphicsEx, and later assignments replace the Graphics inside that same wrapper.
		/// </summary>
		public Graphics Graphics
		{
			get
			{
				if (fGraphics == null)
					fGraphics = GraphicsEx.CreateMeasuringGraphics();
				return fGraphics.Graphics;
			}
			set 
			{
				if (fGraphics == null)
					fGraphics = new GraphicsEx(value, false);
				else
					fGraphics.Graphics = value;
			}
		}

		/// <summary>
		/// Disposes the wrapper only if the Graphics property was ever used.
		/// </summary>
		public void Dispose()
		{
			if (fGraphics != null)
				fGraphics.Dispose();
		}

		public void PaintRectangle(Brush brush, Pen pen, Rectangle r)
		{
			ExpandBounds(r);
		}

		public void PaintRectangle(Brush brush, Pen pen, RectangleF r)
		{
			ExpandBounds(r);
		}

		/// <summary>
		/// A maxWidth of 0 means no wrapping width. useCharacterRanges is not consulted.
		/// </summary>
		public SizeF MeasureString(string s, Font font, int maxWidth, bool useCharacterRanges)
		{
			if (maxWidth == 0)
				return Graphics.MeasureString(s, font);
			return Graphics.MeasureString(s, font, maxWidth);
		}

		public void DrawLine(Pen pen, int x, int y, int x2, int y2)
		{
			ExpandBounds(x, y);
			ExpandBounds(x2, y2);
		}

		public void DrawLine(Pen pen, float x, float y, float x2, float y2)
		{
			ExpandBounds(x, y);
			ExpandBounds(x2, y2);
		}

		public void DrawPolyLine(Pen pen, Point[] points)
		{
			foreach (PointF pt in points)
				ExpandBounds(pt);
		}

		public void PaintRectangle(Brush brush, Pen pen, int x, int y, int w, int h)
		{
			ExpandBounds(x, y, w, h);
		}

		public void PaintRectangle(Brush brush, Pen pen, float x, float y, float w, float h)
		{
			ExpandBounds(x, y, w, h);
		}

		public void PaintRectangles(Brush brush, Pen pen, Rectangle[] rects)
		{
			foreach (Rectangle r in rects)
				ExpandBounds(r);
		}

		public float GetFontHeight(Font font)
		{
			return font.GetHeight(Graphics);
		}

		/// <summary>
		/// The string is measured within the box size, and the measured size is then placed around
		/// the anchor that GetAnchor picks inside r, not at r's corner.
		/// </summary>
		public void DrawString(string s, Font font, Brush brush, RectangleF r, StringFormat format)
		{
			// Ignore brush
			SizeF size = Graphics.MeasureString(s, font, r.Size, format);
			PointF anchor = GetAnchor(r, format);
			DrawString(anchor.X, anchor.Y, size, format.Alignment, format.LineAlignment);
		}

		/// <summary>
		/// Near, Center and Far (0, 1, 2) anchor the text at the box's start, centre and end.
		/// </summary>
		static PointF GetAnchor(RectangleF r, StringFormat format)
		{
			return new PointF(r.X + r.Width * (int)format.Alignment / 2, r.Y + r.Height * (int)format.LineAlignment / 2);
		}

		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			// Ignore brush
			SizeF size = Graphics.MeasureString(s, font, new PointF(x, y), format);
			DrawString(x, y, size, format.Alignment, format.LineAlignment);
		}

		public void DrawString(string s, Font font, Brush brush, int x, int y, StringFormat format)
		{
			// Ignore brush
			SizeF size = Graphics.MeasureString(s, font, new PointF(x, y), format);
			DrawString(x, y, size, format.Alignment, format.LineAlignment);
		}

		void DrawString(float x, float y, SizeF sz, StringAlignment alignment, StringAlignment lineAlignment)
		{
			DrawString((int)x, (int)y, sz.ToSize(), alignment, lineAlignment);
		}

		/// <summary>
		/// Places a box of size sz so that (x,y) is its left, centre or right edge horizontally and
		/// its top, centre or bottom vertically. Centre uses (size+1)/2 in integer division, so an
		/// odd width of 7 shifts left by 4.
		/// </summary>
		void DrawString(int x, int y, Size sz, StringAlignment alignment, StringAlignment lineAlignment)
		{
			Rectangle r = new Rectangle(x, y, sz.Width, sz.Height);

			switch (alignment)
			{
				case StringAlignment.Near:
					r.X = x;
					break;
				case StringAlignment.Center:
					r.X = x - (sz.Width + 1) / 2;
					break;
				case StringAlignment.Far:
					r.X = x - sz.Width;
					break;
			}

			switch (lineAlignment)
			{
				case StringAlignment.Near:
					r.Y = y;
					break;
				case StringAlignment.Center:
					r.Y = y - (sz.Height + 1) / 2;
					break;
				case StringAlignment.Far:
					r.Y = y - sz.Height;
					break;
			}

			ExpandBounds(r);
		}

		/// <summary>
		/// The box is found at the anchor inside rect and shifted so that ptCenter becomes the
		/// origin. The matrix then rotates it and translates it back, which together turns the box
		/// about ptCenter.
		/// </summary>
		public void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle, PointF ptCenter)
		{
			// Ignore brush
			Point pt = Point.Truncate(GetAnchor(rect, format));
			Size size;
			// A zero-width rect means unbounded measuring. Otherwise the width is truncated to int
			// for wrapping.
			if (rect.Width == 0)
				size = Graphics.MeasureString(s, font).ToSize();
			else
				size =  Graphics.MeasureString(s, font, (int)rect.Width).ToSize();
			Rectangle r;
			GetTextBoundingRectangle(pt, size, format.Alignment, format.LineAlignment, out r);
			Matrix mx = new Matrix();
			mx.Translate(ptCenter.X, ptCenter.Y);
			mx.Rotate(angle);
			r.Offset((int)-ptCenter.X, (int)-ptCenter.Y);
			// All four corners are transformed because after rotation any of them can be the
			// extreme in x or y.
			Point[] org = new Point[4];
			org[0] = r.Location;
			org[1] = new Point(r.X + r.Width, r.Y);
			org[2] = new Point(r.X, r.Y + r.Height);
			org[3] = new Point(r.X + r.Width, r.Y + r.Height);
			Point[] points = org;
			mx.TransformPoints(points);
			mx.Dispose();
			foreach (Point p in points)
				ExpandBounds(p);
		}

		/// <summary>
		/// The aligned box is built around the origin, rotated there and then moved to p, so p is
		/// both the anchor and the pivot.
		/// </summary>
		public void DrawStringAngle(string s, Font font, Brush brush, PointF p, StringFormat format, float angle)
		{
			// Ignore brush
			Point pt = new Point(0, 0);
			SizeF size =  Graphics.MeasureString(s, font);
			Size sz = size.ToSize();
			Rectangle r;
			GetTextBoundingRectangle(pt, sz, format.Alignment, format.LineAlignment, out r);
			Point[] org = new Point[4];
			org[0] = r.Location;
			org[1] = new Point(r.X + r.Width, r.Y);
			org[2] = new Point(r.X, r.Y + r.Height);
			org[3] = new Point(r.X + r.Width, r.Y + r.Height);
			Point[] points = org;
			Matrix mx = new Matrix();
			mx.Translate(p.X, p.Y);
			mx.Rotate(angle);
			mx.TransformPoints(points);
			mx.Dispose();
			foreach (Point point in points)
				ExpandBounds(point);
		}

		/// <summary>
		/// Uses the same alignment rules as the private DrawString helper but returns the rectangle
		/// instead of adding it to the bounds. Any alignment value other than Near, Center or Far
		/// leaves X or Y at 0.
		/// </summary>
		static public void GetTextBoundingRectangle(Point pt, Size sz, StringAlignment alignment, StringAlignment lineAlignment, out Rectangle boundingRectangle)
		{
			boundingRectangle = new Rectangle(0, 0, sz.Width, sz.Height);

			switch (alignment)
			{
				case StringAlignment.Near:
					boundingRectangle.X = pt.X;
					break;
				case StringAlignment.Center:
					boundingRectangle.X = pt.X - (sz.Width + 1) / 2;
					break;
				case StringAlignment.Far:
					boundingRectangle.X = pt.X - sz.Width;
					break;
			}

			switch (lineAlignment)
			{
				case StringAlignment.Near:
					boundingRectangle.Y = pt.Y;
					break;
				case StringAlignment.Center:
					boundingRectangle.Y = pt.Y - (sz.Height + 1) / 2;
					break;
				case StringAlignment.Far:
					boundingRectangle.Y = pt.Y - sz.Height;
					break;
			}
		}

		public void PaintPolygon(Brush brush, Pen pen, Point[] points)
		{
			foreach (Point pt in points)
				ExpandBounds(pt);
		}

		public void PaintPolygon(Brush brush, Pen pen, PointF[] points)
		{
			foreach (PointF pt in points)
				ExpandBounds(pt);
		}

		/// <summary>
		/// The whole bounding box of the ellipse is added, not its curve.
		/// </summary>
		public void PaintEllipse(Brush brush, Pen pen, int x, int y, int w, int h)
		{
			// Ignore shape
			ExpandBounds(x, y, w, h);
		}

		public void PaintEllipse(Brush brush, Pen pen, float x, float y, float w, float h)
		{
			// Ignore shape
			ExpandBounds(x, y, w, h);
		}

		public void DrawArc(Pen pen, int x, int y, int w, int h, double startAngle, double sweepAngle)
		{
			// Ignore shape
			ExpandBounds(x, y, w, h);
		}

		public void DrawArc(Pen pen, float x, float y, float w, float h, double startAngle, double sweepAngle)
		{
			// Ignore shape
			ExpandBounds(x, y, w, h);
		}

		public void PaintPie(Brush brush, Pen pen, Rectangle r, double startAngle, double sweepAngle)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only the path's axis-aligned bounds, as reported by GetBounds, are added.
		/// </summary>
		public void PaintPath(Brush brush, Pen pen, GraphicsPath path)
		{
			// Ignore shape
			ExpandBounds(path.GetBounds());
		}

		/// <summary>
		/// Adds nCount control points starting at index nStart. fTension is ignored, so any bulge
		/// of the curve beyond its points is not counted.
		/// </summary>
		public void DrawCurve(Pen pen, Point[] pt, int nStart, int nCount, float fTension)
		{
			for (int i = 0; i < nCount; i++)
				ExpandBounds(pt[i + nStart]);
		}

		public void SetOrigin(int x, int y)
		{
			fOrigin = new Point(x, y);
		}

		// IGraphicsEx

		public void DrawImage(Image image, float x, float y)
		{
			// Uses the image's own Width and Height as the drawn size.
			ExpandBounds(x, y, image.Width, image.Height);
		}

		public void DrawImage(Image image, RectangleF r)
		{
			ExpandBounds(r);
		}

		/// <summary>
		/// The drawn size is taken from the source rectangle, placed at (x,y).
		/// </summary>
		public void DrawImage(Image image, float x, float y, RectangleF src)
		{
			ExpandBounds(x, y, src.Width, src.Height);
		}

		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr)
		{
			ExpandBounds(rTarget);
		}

		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit)
		{
			ExpandBounds(rTarget);
		}

		/// <summary>
		/// imageUrl has no effect on the bounds, and the call goes to the overload without it.
		/// </summary>
		public void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr, string imageUrl)
		{
			DrawImage(image, rTarget, x, y, w, h, graphicsUnit, imgAttr);
		}

		public void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle)
		{
			// The pivot comes from GraphicsEx.GetAnglePivot, and the work is done by the overload
			// that rotates about a given centre.
			DrawStringAngle(s, font, brush, rect, format, angle, GraphicsEx.GetAnglePivot(rect, format));
		}

		public void DrawPolygonBorder(Pen pen, Point[] points)
		{
			foreach (Point pt in points)
				ExpandBounds(pt);
		}

		public void DrawImage(Image image, int x, int y)
		{
			ExpandBounds(x, y, image.Width, image.Height);
		}

		public void DrawImage(Image image, int x, int y, Rectangle src)
		{
			ExpandBounds(x, y, src.Width, src.Height);
		}

		public void DrawImage(Image image, Rectangle rTarget, int x, int y, int w, int h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr)
		{
			ExpandBounds(rTarget);
		}

		public void RenderToolBarCommand(CommandID commandId, ICommandContext context, Rectangle bounds)
		{

		}

		// IGraphicsEx

		public SmoothFlags Smooth
		{
			get	{ return SmoothFlags.None; }
			set {}
		}

		public object CurrentObject
		{
			get	{ return null; }
			set {}
		}

		public IPaintDCHost CurrentHost
		{
			get	{ return null; }
			set {}
		}

		/// <summary>
		/// Returns the GraphicsNativeRegion type, which is the only region type the Clip setter
		/// applies to the underlying Graphics.
		/// </summary>
		public GraphicsRegion CreateRegion(RectangleF r)
		{
			return new GraphicsEx.GraphicsNativeRegion(r);
		}

		public GraphicsRegion CreateRegion(GraphicsPath path)
		{
			return new GraphicsEx.GraphicsNativeRegion(path);
		}

		/// <summary>
		/// The getter returns whatever was last assigned. A null value resets the Graphics clip. A
		/// non-native region is stored but leaves the Graphics clip unchanged. Clipping never trims
		/// the recorded bounds.
		/// </summary>
		public GraphicsRegion Clip
		{
			get { return fClip; }
			set 
			{
				if (value == null)
				{
					Graphics.ResetClip();
				}
				else
				{
					GraphicsEx.GraphicsNativeRegion nativeRegion = value as GraphicsEx.GraphicsNativeRegion;
					if (nativeRegion != null)
						Graphics.Clip = nativeRegion.Region;
				}
				fClip = value;
			}
		}

		// IGraphicsEx

		public void MultiplyTransform(Matrix matrix, MatrixOrder matrixOrder)
		{
			// Not supported
			throw new NotImplementedException();
		}

		public void RotateTransform(float angle, MatrixOrder matrixOrder)
		{
			// Not supported
			throw new NotImplementedException();
		}

		public void ScaleTransform(float sx, float sy, MatrixOrder matrixOrder)
		{
			// Not supported
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only translation reaches the underlying Graphics. Recorded bounds still use the
		/// untransformed coordinates.
		/// </summary>
		public void TranslateTransform(float dx, float dy, MatrixOrder matrixOrder)
		{
			Graphics.TranslateTransform(dx, dy, matrixOrder);
		}

		public void ResetTransform()
		{
			// Not supported
			throw new NotImplementedException();
		}

		public Matrix Transform
		{
			get { return Graphics.Transform; }
			set { Graphics.Transform = value; }
		}

		public object Save()
		{
			return Graphics.Save();
		}

		/// <summary>
		/// state must be the object returned by Save, because it is cast to GraphicsState.
		/// </summary>
		public void Restore(object state)
		{
			Graphics.Restore((GraphicsState)state);
		}

		void IGraphicsEx.BeginPaint(IntPtr p, Graphics g, Rectangle rect, Rectangle rClip, GraphicsPaintFlags paintFlags)
		{
			// Ignore
		}

		void IGraphicsEx.EndPaint()
		{
			// Ignore
		}


		/// <summary>
		/// No offscreen painter is offered, matching Capabilities of None.
		/// </summary>
		IGraphicsExImage IGraphicsEx.BuildPainter(Size size)
		{
			return null;
		}

		GraphicsCapabilities IGraphicsEx.Capabilities
		{
			get	{ return GraphicsCapabilities.None; }
		}


		void IGraphicsEx.ChangeItem(GraphicsItem item, object ob)
		{
			// Ignore
		}

		bool IGraphicsEx.StartEffect(string effect)
		{
			// Do nothing
			return false;
		}

		void IGraphicsEx.EndEffect()
		{
			// Do nothing
		}

		void IGraphicsEx.ReleaseObject()
		{
			// Ignore
		}

		string IGraphicsEx.ExtraClass
		{
			get { return fExtraClass; }
			set { fExtraClass = value; }
		}
	}
}
