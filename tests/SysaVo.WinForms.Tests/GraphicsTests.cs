/*
 * Checks GraphicsEx and MeasureBoundsGraphics by drawing into new bitmaps and reading pixels back.
 * The tests cover the painting primitives, smoothing flags, clip and transform save and restore,
 * opacity masks, effects, DPI scaling, and the bounds MeasureBoundsGraphics collects. A new Bitmap
 * starts fully transparent, so an alpha of 0 shows nothing was drawn there.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	public class GraphicsTests
	{
		/// <summary>
		/// Built with FromArgb because a named Color such as Color.Red is not equal to the unnamed
		/// colour GetPixel returns.
		/// </summary>
		static Color Red = Color.FromArgb(255, 255, 0, 0);
		static Color Blue = Color.FromArgb(255, 0, 0, 255);

		[Fact]
		public void GraphicsExPaintsWhereAsked()
		{
			Bitmap bmp = new Bitmap(100, 100);
			Bitmap img = new Bitmap(4, 4);
			using (Graphics g = Graphics.FromImage(img))
				g.Clear(Blue);

			using (GraphicsEx gx = GraphicsEx.FromImage(bmp, false))
			{
				// Each shape fills its own 10 by 10 area along the top and is sampled at that
				// area's centre.
				gx.PaintRectangle(Brushes.Red, null, 0, 0, 10, 10);
				gx.PaintEllipse(Brushes.Lime, null, 20f, 0f, 10f, 10f);
				gx.PaintPolygon(Brushes.Blue, null, new[] { new Point(40, 0), new Point(50, 0), new Point(50, 10), new Point(40, 10) });
				GraphicsPath path = new GraphicsPath();
				path.AddRectangle(new Rectangle(60, 0, 10, 10));
				gx.PaintPath(Brushes.Yellow, null, path);
				// The 3-pixel line at y 20 covers row 20 and leaves row 25 untouched.
				gx.DrawLine(new Pen(Color.Black, 3), 0, 20, 100, 20);
				gx.DrawString("W", new Font(FontFamily.GenericSansSerif, 20), Brushes.Black, 0, 30, StringFormat.GenericDefault);
				// The 4 by 4 image at (80,80) covers (81,81) and stops short of (85,85).
				gx.DrawImage(img, 80, 80);
			}

			Assert.Equal(Red, bmp.GetPixel(5, 5));
			Assert.Equal(Color.FromArgb(255, 0, 255, 0), bmp.GetPixel(25, 5));
			Assert.Equal(Blue, bmp.GetPixel(45, 5));
			Assert.Equal(Color.FromArgb(255, 255, 255, 0), bmp.GetPixel(65, 5));
			Assert.Equal(255, bmp.GetPixel(50, 20).A);
			Assert.Equal(0, bmp.GetPixel(50, 25).A);
			Assert.Equal(Blue, bmp.GetPixel(81, 81));
			Assert.Equal(0, bmp.GetPixel(85, 85).A);
			bool text = false;
			// Any drawn pixel in this area shows the text was drawn.
			for (int x = 0; x < 40; x++)
				for (int y = 30; y < 60; y++)
					text |= bmp.GetPixel(x, y).A != 0;
			Assert.True(text);
		}

		[Fact]
		public void SmoothSetsModesAsDocumented()
		{
			Bitmap bmp = new Bitmap(10, 10);
			using (GraphicsEx gx = new GraphicsEx(Graphics.FromImage(bmp)))
			{
				// Border turns on anti-aliased shapes and Text turns on ClearType text.
				// TextAntiAlias alone gives anti-aliased text with plain shapes, and TextSystem
				// uses the system default.
				gx.Smooth = SmoothFlags.Border | SmoothFlags.Text;
				Assert.Equal(SmoothingMode.AntiAlias, gx.Graphics.SmoothingMode);
				Assert.Equal(TextRenderingHint.ClearTypeGridFit, gx.Graphics.TextRenderingHint);
				gx.Smooth = SmoothFlags.TextAntiAlias;
				Assert.Equal(SmoothingMode.None, gx.Graphics.SmoothingMode);
				Assert.Equal(TextRenderingHint.AntiAlias, gx.Graphics.TextRenderingHint);
				gx.Smooth = SmoothFlags.TextSystem | SmoothFlags.Text;
				Assert.Equal(TextRenderingHint.SystemDefault, gx.Graphics.TextRenderingHint);
				// None goes back to single-bit text and reads back as None.
				gx.Smooth = SmoothFlags.None;
				Assert.Equal(TextRenderingHint.SingleBitPerPixelGridFit, gx.Graphics.TextRenderingHint);
				Assert.Equal(SmoothFlags.None, gx.Smooth);
			}
		}

		[Fact]
		public void ClipTransformSaveRestore()
		{
			Bitmap bmp = new Bitmap(50, 50);
			using (GraphicsEx gx = GraphicsEx.FromImage(bmp, false))
			{
				// With the 20 by 20 clip, the red fill stops at 20 and (25,25) stays transparent.
				gx.Clip = gx.CreateRegion(new RectangleF(0, 0, 20, 20));
				gx.PaintRectangle(Brushes.Red, null, 0, 0, 50, 50);
				gx.Clip = null;

				// Restore drops the 100-pixel move made after Save and keeps the 30, so the blue
				// square covers 30 to 40.
				gx.TranslateTransform(30, 30, MatrixOrder.Append);
				object state = gx.Save();
				gx.TranslateTransform(100, 100, MatrixOrder.Append);
				gx.Restore(state);
				Assert.Equal(30f, gx.Transform.OffsetX);
				gx.PaintRectangle(Brushes.Blue, null, 0, 0, 10, 10);
			}

			Assert.Equal(Red, bmp.GetPixel(10, 10));
			Assert.Equal(0, bmp.GetPixel(25, 25).A);
			Assert.Equal(Blue, bmp.GetPixel(35, 35));
			Assert.Equal(0, bmp.GetPixel(45, 45).A);
		}

		[Fact]
		public void OpacityMaskSetsAlphaInsideBounds()
		{
			Bitmap bmp = new Bitmap(40, 40);
			using (GraphicsEx gx = GraphicsEx.FromImage(bmp, false))
			{
				IGraphicsEx ix = gx;
				// The half-alpha mask gives alpha 128 inside its bounds and keeps the red channel
				// at 255. Outside the bounds nothing is drawn.
				ix.ChangeItem(GraphicsItem.OpacityMask, new GraphicsEx.OpacityMaskInfo
				{
					Brush = new SolidBrush(Color.FromArgb(128, Color.Black)),
					Bounds = new Rectangle(10, 10, 20, 20)
				});
				gx.PaintRectangle(Brushes.Red, null, 0, 0, 40, 40);
				ix.ChangeItem(GraphicsItem.OpacityMask, null);
			}

			Color inside = bmp.GetPixel(20, 20);
			Assert.Equal(128, inside.A);
			Assert.Equal(255, inside.R);
			Assert.Equal(0, bmp.GetPixel(5, 5).A);
		}

		[Fact]
		public void BlurEffectBlursAndOtherEffectsDrawNothing()
		{
			Bitmap bmp = new Bitmap(60, 60);
			using (GraphicsEx gx = GraphicsEx.FromImage(bmp, false))
			{
				IGraphicsEx ix = gx;
				// The blur keeps the centre solid red but softens the edge at x 15 to partial
				// alpha. An unknown effect draws nothing, so the blue never shows.
				ix.StartEffect("BlurBitmapEffect");
				gx.PaintRectangle(Brushes.Red, null, 15, 15, 30, 30);
				ix.EndEffect();
				ix.StartEffect("Unknown");
				gx.PaintRectangle(Brushes.Blue, null, 0, 0, 60, 60);
				ix.EndEffect();
			}

			Assert.Equal(Red, bmp.GetPixel(30, 30));
			Assert.InRange(bmp.GetPixel(15, 30).A, 1, 254);
			Assert.Equal(0, bmp.GetPixel(2, 2).A);
		}

		[Fact]
		public void LogicalToScreenScalesByDpi()
		{
			Assert.True(GraphicsEx.ScreenDpi > 0);
			Assert.Equal(GraphicsEx.ScreenDpi, GraphicsEx.LogicalToScreen(96));
			// Sets the DPI field directly: 10 * 144 / 96 = 15. The finally block sets it back to 0
			// even if the assertion fails.
			GraphicsEx.g_screenDpi = 144;
			try
			{
				Assert.Equal(15, GraphicsEx.LogicalToScreen(10));
			}
			finally
			{
				GraphicsEx.g_screenDpi = 0;
			}
		}

		[Fact]
		public void MeasureBoundsAlignsTextInLayoutBox()
		{
			using (MeasureBoundsGraphics mg = new MeasureBoundsGraphics())
			{
				StringFormat format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
				// Far alignment puts the right edge at 100 + 150 = 250. Centring vertically puts
				// the middle at 40 + 30 = 70, so top plus bottom is about 140, with one pixel
				// allowed for rounding.
				mg.DrawString("Hello", new Font(FontFamily.GenericSansSerif, 12), Brushes.Black, new RectangleF(100, 40, 150, 60), format);
				Assert.Equal(250, mg.Bounds.Right);
				Assert.InRange(mg.Bounds.Top + mg.Bounds.Bottom, 139, 141);
			}
		}

		[Fact]
		public void MeasureBoundsCoversRotatedTextInLayoutBox()
		{
			using (MeasureBoundsGraphics mg = new MeasureBoundsGraphics())
			{
				Font font = new Font(FontFamily.GenericSansSerif, 12);
				StringFormat far = new StringFormat { Alignment = StringAlignment.Far };
				// Angle 0 around the box's own corner gives the same right edge as plain drawing.
				mg.DrawStringAngle("Hello", font, Brushes.Black, new RectangleF(100, 40, 150, 60), far, 0, new PointF(100, 40));
				Assert.Equal(250, mg.Bounds.Right);

				// Without a pivot it turns around the aligned corner, 250,40, as GraphicsEx does.
				mg.ResetBounds();
				mg.DrawStringAngle("Hello", font, Brushes.Black, new RectangleF(100, 40, 150, 60), far, 90);
				Assert.True(mg.Bounds.Contains(new Rectangle(235, 1, 11, 37)));
			}
		}

		[Fact]
		public void MeasureBoundsMeasuresWithAssignedGraphicsAndLeavesIt()
		{
			Bitmap bmp = new Bitmap(10, 10);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				using (MeasureBoundsGraphics mg = new MeasureBoundsGraphics())
				{
					// Clearing g after mg is disposed shows that mg leaves the assigned Graphics
					// usable.
					mg.Graphics = g;
					Assert.True(mg.MeasureString("Hello", new Font(FontFamily.GenericSansSerif, 12), 0, false).Width > 10);
				}
				g.Clear(Red);
			}
		}

		[Fact]
		public void MeasureBoundsRecordsUnionAndText()
		{
			using (MeasureBoundsGraphics mg = new MeasureBoundsGraphics())
			{
				mg.PaintRectangle(Brushes.Red, null, 5, 5, 10, 10);
				mg.PaintEllipse(Brushes.Red, null, 20, 20, 5, 5);
				// The union of (5,5,10,10) and (20,20,5,5) runs from (5,5) to (25,25).
				Assert.Equal(new Rectangle(5, 5, 20, 20), mg.Bounds);

				Font font = new Font(FontFamily.GenericSansSerif, 12);
				SizeF size = mg.MeasureString("Hello", font, 0, false);
				Assert.True(size.Width > 10 && size.Height > 5);

				mg.ResetBounds();
				StringFormat far = new StringFormat { Alignment = StringAlignment.Far };
				// With a point and Far alignment, the text ends at x 100 and starts at y 50.
				mg.DrawString("Hello", font, Brushes.Black, 100, 50, far);
				Assert.Equal(100, mg.Bounds.Right);
				Assert.Equal(50, mg.Bounds.Top);
				Assert.True(mg.Bounds.Left < 100 - 10);
			}
		}
	}
}
