/*
 * Declares the drawing operations, so that the same painting code can either draw on a Graphics or
 * only gather what would be drawn. Every Paint method takes a brush and a pen together, and most
 * operations come as integer and float overloads of one call. State is kept by round trips: Save
 * gives an opaque object that Restore takes back, and the transform, clip and smoothing settings
 * can be read and set. The demo wraps a panel's Graphics in GraphicsEx and passes it to a
 * template's Paint.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Drawing surface shared by GraphicsEx, which paints, and MeasureBoundsGraphics, which only
	/// records what would be painted.
	/// </summary>
	public interface IGraphicsEx : IDisposable
	{
		/// <summary>
		/// The wrapped GDI+ surface; it is settable, so the painter can be pointed at another
		/// Graphics.
		/// </summary>
		Graphics Graphics { get; set; }

		/// <summary>
		/// Four forms of one operation, for rectangles and for integer or float coordinates; the
		/// other shapes follow the same pattern of overloads.
		/// </summary>
		void PaintRectangle(Brush brush, Pen pen, Rectangle r);
		void PaintRectangle(Brush brush, Pen pen, RectangleF r);
		void PaintRectangle(Brush brush, Pen pen, int x, int y, int w, int h);
		void PaintRectangle(Brush brush, Pen pen, float x, float y, float w, float h);
		void PaintRectangles(Brush brush, Pen pen, Rectangle[] rects);
		SizeF MeasureString(string s, Font font, int maxWidth, bool useCharacterRanges);
		void DrawLine(Pen pen, int x, int y, int x2, int y2);
		void DrawLine(Pen pen, float x, float y, float x2, float y2);
		void DrawPolyLine(Pen pen, Point[] points);
		float GetFontHeight(Font font);
		void DrawString(string s, Font font, Brush brush, RectangleF r, StringFormat format);
		void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format);
		void DrawString(string s, Font font, Brush brush, int x, int y, StringFormat format);
		/// <summary>
		/// The three DrawStringAngle forms rotate text by an angle; only this form names its own
		/// centre of rotation.
		/// </summary>
		void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle, PointF ptCenter);
		void DrawStringAngle(string s, Font font, Brush brush, PointF p, StringFormat format, float angle);
		void DrawStringAngle(string s, Font font, Brush brush, RectangleF rect, StringFormat format, float angle);
		void PaintPolygon(Brush brush, Pen pen, Point[] p);
		void PaintPolygon(Brush brush, Pen pen, PointF[] p);
		void PaintEllipse(Brush brush, Pen pen, int x, int y, int w, int h);
		void PaintEllipse(Brush brush, Pen pen, float x, float y, float w, float h);
		/// <summary>
		/// The angles are doubles here, while Graphics.DrawArc takes floats.
		/// </summary>
		void DrawArc(Pen pen, int x, int y, int w, int h, double startAngle, double sweepAngle);
		void DrawArc(Pen pen, float x, float y, float w, float h, double startAngle, double sweepAngle);
		void PaintPie(Brush brush, Pen pen, Rectangle r, double startAngle, double sweepAngle);
		void PaintPath(Brush brush, Pen pen, GraphicsPath path);
		void DrawCurve(Pen pen, Point[] pt, int nStart, int nCount, float fTension);
		void SetOrigin(int x, int y);
		void DrawImage(Image image, float x, float y);
		void DrawImage(Image image, RectangleF r);
		void DrawImage(Image image, float x, float y, RectangleF src);
		void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr);
		void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit);
		void DrawImage(Image image, RectangleF rTarget, float x, float y, float w, float h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr, string imageUrl);
		void DrawImage(Image image, int x, int y);
		void DrawImage(Image image, int x, int y, Rectangle src);
		void DrawImage(Image image, Rectangle rTarget, int x, int y, int w, int h, GraphicsUnit graphicsUnit, ImageAttributes imgAttr);
		void DrawPolygonBorder(Pen pen, Point[] p);
		void RenderToolBarCommand(int commandId, ICommandContext context, Rectangle bounds);

		/// <summary>
		/// Bits from SmoothFlags select which parts, such as fills, borders or text, are
		/// antialiased.
		/// </summary>
		SmoothFlags Smooth { get; set; }
		object CurrentObject { get; set; }
		IPaintDCHost CurrentHost { get; set; }

		/// <summary>
		/// Clip regions come from the painter's own CreateRegion, built from a rectangle or a path,
		/// and are set back through Clip.
		/// </summary>
		GraphicsRegion CreateRegion(RectangleF r);
		GraphicsRegion CreateRegion(GraphicsPath path);
		GraphicsRegion Clip { get; set; }

		/// <summary>
		/// Each transform call takes a MatrixOrder, as Graphics does, which says whether the new
		/// matrix is applied before or after the current one.
		/// </summary>
		void MultiplyTransform(Matrix matrix, MatrixOrder matrixOrder);
		void RotateTransform(float angle, MatrixOrder matrixOrder);
		void ScaleTransform(float sx, float sy, MatrixOrder matrixOrder);
		void TranslateTransform(float dx, float dy, MatrixOrder matrixOrder);
		void ResetTransform();
		Matrix Transform { get; set; }

		/// <summary>
		/// Save returns an opaque state object that Restore takes back, as Graphics.Save and
		/// Graphics.Restore pass a GraphicsState.
		/// </summary>
		object Save();
		void Restore(object state);

		void BeginPaint(IntPtr hDC, Graphics pGraphics, Rectangle rcPaint, Rectangle viewport, GraphicsPaintFlags flags);
		void EndPaint();
		/// <summary>
		/// Gives a painter over an image of the given size, which IGraphicsExImage can then save.
		/// </summary>
		IGraphicsExImage BuildPainter(Size size);
		GraphicsCapabilities Capabilities { get; }
		/// <summary>
		/// Switches a drawing item such as the opacity mask on (param set) or off (null).
		/// </summary>
		void ChangeItem(GraphicsItem type, object param);
		bool StartEffect(string effectName);
		void EndEffect();
		void ReleaseObject();
		string ExtraClass { get; set; }
	}

	/// <summary>
	/// A painter drawing into an image that can be saved.
	/// </summary>
	public interface IGraphicsExImage
	{
		/// <summary>
		/// Saves the image either with a known ImageFormat or with an explicit codec and encoder
		/// parameters, as Image.Save offers.
		/// </summary>
		void SaveImage(Stream stream, ImageFormat imgFmt);
		void SaveImage(Stream stream, ImageCodecInfo info, EncoderParameters encParam);
	}
}
