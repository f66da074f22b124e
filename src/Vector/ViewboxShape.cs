using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Scales a single content shape so its view box, plus the content's margins, fills the control
	/// bounds.
	/// </summary>
	internal class ViewboxShape : Shape
	{
		private Shape content;
		private SizeF viewSize;

		public ViewboxShape()
			: base(Shape.Flags.None)
		{
		}

		public override bool AddChild(object child)
		{
			content = (Shape)child;
			return content != null;
		}

		public override bool ParseValue(string name, string value)
		{
			switch (name)
			{
				case "ViewWidth":
				case "VW":
					this.viewSize.Width = VectorUtils.ParseFloat(value);
					return true;

				case "VH":
				case "ViewHeight":
					this.viewSize.Height = VectorUtils.ParseFloat(value);
					return true;
			}
			return base.ParseValue(name, value);
		}

		public override void Draw(IGraphicsEx g, ref RectangleF dataBounds, ref RectangleF controlBounds, float alpha, ShapePaintInfo paintInfo)
		{
			if (content == null)
				return;

			// A nonzero view width selects the explicit view size; otherwise the size of the
			// content's own bounds, at 0,0, defines the view box.
			RectangleF viewRectangle;
			if (this.viewSize.Width != 0)
				viewRectangle = new RectangleF(0, 0, this.viewSize.Width, this.viewSize.Height);
			else
				viewRectangle = new RectangleF(PointF.Empty, content.Bounds(ref controlBounds).Size);

			RectangleF scaleRectangle = viewRectangle;
			RectangleF margins = content.m_margins;
			// Margins widen the scaled area, e.g. view width 100 with margins 10 and 10 gives 120,
			// so a 240-wide control scales by 2.
			scaleRectangle.Width += margins.X + margins.Width;
			scaleRectangle.Height += margins.Y + margins.Height;

			// Saved so the translate and scale below are undone after the content draws.
			Matrix oldMatrix = g.Transform;

			float scaleX = controlBounds.Width / scaleRectangle.Width;
			float scaleY = controlBounds.Height / scaleRectangle.Height;

			if (margins.X != 0 || margins.Y != 0)
				g.TranslateTransform(margins.X * scaleX, margins.Y * scaleY, MatrixOrder.Append);

			// Prepend puts this translation before the scale in the matrix order, so control
			// offsets stay in device units while content coordinates are scaled.
			g.TranslateTransform(controlBounds.Left, controlBounds.Top, MatrixOrder.Prepend);
			g.ScaleTransform(scaleX, scaleY, MatrixOrder.Prepend);

			RectangleF childRect = viewRectangle;
			// The content gets the unscaled view rectangle, without the margins the translation
			// above already applied, as both data and control bounds, since the transform does
			// the sizing.
			content.Draw(g, ref childRect, ref childRect, alpha, paintInfo);

			g.Transform = oldMatrix;
		}
	}
}
